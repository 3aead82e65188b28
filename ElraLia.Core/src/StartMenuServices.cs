using System;
using System.IO;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;

namespace ElraLia.Core
{
   /// <summary>
   /// Creates folders and shortcuts under the current user's Programs start-menu folder; every
   /// failure is returned as false.
   /// </summary>
   public static class StartMenuServices
   {
      public static bool CreateGroup(string group)
      {
         try
         {
            DirectoryInfo pgm = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
            // group is joined as if it were a file name; its full path names the group folder.
            FileInfo finfo = new FileInfo(Path.Combine(pgm.FullName, group));
            // Create does nothing when the folder already exists.
            new DirectoryInfo(finfo.FullName).Create();
            return true;
         }
         catch
         {
            // Eat all issues
         }
         return false;
      }

      public static bool AddShortcut(string group, string name, FileInfo exeInfo, FileInfo iconInfo)
      {
         try
         {
            DirectoryInfo pgm = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
            // The shortcut goes in a folder named after the shortcut, inside the group.
            FileInfo parentInfo = new FileInfo(Path.Combine(pgm.FullName, group, name));
            new DirectoryInfo(parentInfo.FullName).Create();

            // The .lnk file is named "Shortcut to " plus the name.
            FileInfo shortcutInfo = new FileInfo(Path.Combine(parentInfo.FullName, "Shortcut to " + name + ".lnk"));

            // Creates the scripting shell by COM class ID and gets a shortcut object for the path.
            IWshShortcut shortcut = ((WshShell)Activator.CreateInstance(
                                                             Marshal.GetTypeFromCLSID( new Guid( "72C24DD5-D70A-438B-8A42-98424B88AFB8" ) ) ))
                                             .CreateShortcut(shortcutInfo.FullName) as IWshShortcut;
            // The as cast gives null on a type mismatch, and that ends in false.
            if (shortcut != null)
            {
               // The description text is fixed for every shortcut.
               shortcut.Description = "Part of ElraLia Project Suite";

               // IMPORTANT: The icon must be an exe file, ICO file, *or other PE object*
               //            Meaning, we cannot just use a JPG, PNG, GIF or Targa image.
               // https://www.microfocus.com/documentation/director/10.0/importEdit.html
               //
               if (iconInfo.Exists)
               {
                  // Without an existing icon file, the shortcut shows the target's default icon.
                  shortcut.IconLocation = iconInfo.FullName;
               }
               shortcut.TargetPath = exeInfo.FullName;
               // Save writes the .lnk file, replacing one already at that path.
               shortcut.Save();

               return true;
            }
         }
         catch
         {
            // Eat all issues
         }
         return false;
      }
   }
}
