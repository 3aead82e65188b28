/*
 * Declares an IUnknown-based COM interface with the message filter methods for incoming calls,
 * retrying rejected calls and pending messages. PreserveSig makes each method return its integer
 * result directly instead of turning failures into exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace TalvoNix.MsProjectIntegration
{
   [ComImport(), Guid("00000016-0000-0000-C000-000000000046"),
   InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   interface IOleMessageFilter
   {
      [PreserveSig]
      int HandleInComingCall(
         int dwCallType,
         System.IntPtr hTaskCaller, 
         int dwTickCount, 
         System.IntPtr lpInterfaceInfo);
      
      [PreserveSig]
      int RetryRejectedCall(
         System.IntPtr hTaskCallee,
         int dwTickCount,
         int dwRejectType);

      [PreserveSig]
      int MessagePending(
         System.IntPtr hTaskCallee,
         int dwTickCount,
         int dwPendingType);
   }
}
