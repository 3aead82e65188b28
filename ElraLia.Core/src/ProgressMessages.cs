using System;

namespace ElraLia.Core
{
   /// <summary>
   /// Builds single progress reports for download and upload start, completion and change; each
   /// call sends a fresh object.
   /// </summary>
   internal static class ProgressMessages
   {
      /// <summary>
      /// progress must not be null, since Report is called on it directly.
      /// </summary>
      public static void DownloadStarting( IProgress<ProgressStateDownUp> progress )
      {
         // NOTE: During Downloading, we make use of the UPLOAD elemnents of the
         //       progress data structure for all OVERALL information. The DOWN
         //       information only pertains to the 1st stage indicators.
         //
         //       This makes use of the space available on displays.
         ProgressStateDownUp who = new ProgressStateDownUp()
                                   {
                                     ProgressTitle = Localization.DownloadProgress,
                                     OverallPrompt = Localization.DownloadStarting
                                   };
         // Only the title and overall prompt are set; every other field keeps its default.
         progress.Report(who);
      }

      /// <summary>
      /// Same shape as DownloadStarting, differing only in the overall prompt.
      /// </summary>
      public static void DownloadComplete( IProgress<ProgressStateDownUp> progress )
      {
         // NOTE: During Downloading, we make use of the UPLOAD elemnents of the
         //       progress data structure for all OVERALL information. The DOWN
         //       information only pertains to the 1st stage indicators.
         //
         //       This makes use of the space available on displays.
         ProgressStateDownUp who = new ProgressStateDownUp()
                                   {
                                     ProgressTitle = Localization.DownloadProgress,
                                     OverallPrompt = Localization.DownloadComplete
                                   };
         // progress must not be null here.
         progress.Report(who);
      }

      /// <summary>
      /// Upload uses the plain ProgressState rather than the down/up structure used for downloads.
      /// </summary>
      public static void UploadStarting( IProgress<ProgressState> progress )
      {
         ProgressState report = new ProgressState()
                                {
                                  ProgressTitle = Localization.UploadProgress,
                                  OverallPrompt = Localization.UploadStarting
                                };
         // progress must not be null.
         progress.Report( report );
      }

      /// <summary>
      /// Only title and overall prompt are set.
      /// </summary>
      public static void UploadComplete( IProgress<ProgressState> progress )
      {
         ProgressState report = new ProgressState()
                                {
                                  ProgressTitle = Localization.UploadProgress,
                                  OverallPrompt = Localization.UploadComplete
                                };
         // progress must not be null.
         progress.Report(report);
      }

      /// <summary>
      /// Percent is a fraction from 0 to 1, not 0 to 100, even though OverallMax is 100.
      /// </summary>
      public static void UploadProgressChanged( IProgress<ProgressState> progress, UploadInfo uploadInfo, long bytesSent, long totalBytesToSend )
      {
         DateTime now  = DateTime.UtcNow;
         // With totalBytesToSend of 0 this division gives NaN or infinity instead of throwing; 50
         // of 200 bytes gives 0.25.
         double percent = (double)bytesSent / totalBytesToSend;
         // Seconds is the projected total duration from the start: 0.25 done after 30 s gives 120
         // s. It is added to the start time to give the expected finish.
         double seconds = percent > 0 ? (now - uploadInfo.Start).TotalSeconds / percent : 0;

         ProgressState report = new ProgressState()
         {
            ProgressTitle = Localization.UploadProgress,
            OverallPrompt = string.Format(Localization.UploadingFormat, uploadInfo.Source.Name),
            OverallExpectedFinish = uploadInfo.Start.AddSeconds(seconds),
            OverallMin = 0,
            OverallMax = 100,
            OverallPercent = percent,
            OverallIsIndeterminate = totalBytesToSend == 0,
            ProgressDetail = string.Empty,
         };
         // progress must not be null.
         progress.Report(report);
      }
   }
}
