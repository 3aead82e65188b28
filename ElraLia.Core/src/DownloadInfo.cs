/*
 * Plain data holder for one download; Start defaults to creation time in UTC.
 */
using System;

namespace ElraLia.Core
{
    public class DownloadInfo
    {
        public int DownloadNumber;
        public Uri Source;
        public System.IO.FileInfo Destination;
        public DateTime Start = DateTime.UtcNow;
    }
}
