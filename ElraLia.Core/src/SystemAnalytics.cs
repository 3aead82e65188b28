/*
 * Takes a one-time snapshot of the host when constructed: OS version, 64-bit flag, runtime
 * version, processor count and drive list, each held in a private field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace ElraLia.Core
{
   public class SystemAnalytics
   {
      public SystemAnalytics()
      {
         try
         {
            this.mOperatingSystem = Environment.OSVersion;
            this.mIs64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            this.mDotNetVersion = Environment.Version;
         }
         catch
         {
            // Eat issues
         }

         // Each group has its own try, so a failure leaves only that group's fields at their
         // defaults (null, false or zero) and the later groups still run.
         try
         {
            this.mProcessorCount = Environment.ProcessorCount;
         }
         catch
         {
            // Eat issues
         }

         try
         {
            this.mDrives = new List<DriveInfo>( DriveInfo.GetDrives() );
         }
         catch
         {
            // Eat issues
         }
      }

      private OperatingSystem mOperatingSystem;
      private bool mIs64BitOperatingSystem;
      private Version mDotNetVersion;
      private int mProcessorCount;
      private List<DriveInfo> mDrives;
   }
}
