/*
 * Watches a directory tree for files matching a pattern and appends one text line to a
 * caller-supplied concurrent queue for each create, change, delete or rename. The constructor
 * wires the handlers but leaves events off until Start is called. Stop turns them off again, and
 * Dispose releases the watcher. FileSystemWatcher raises its handlers on its own threads, and a
 * ConcurrentQueue lets them enqueue while the caller reads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace ElraLia.Core
{
    public class InstallWatcher : IDisposable
    {
        private FileSystemWatcher mWatcher;
        private ConcurrentQueue<String> mItems;

        public InstallWatcher(DirectoryInfo root, String pattern, ConcurrentQueue<String> items)
        {
            mWatcher = new FileSystemWatcher()
            {
                Path                  = root.FullName,
                NotifyFilter          = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter                = pattern,
                IncludeSubdirectories = true
            };
            mWatcher.Created += OnChanged;
            mWatcher.Deleted += OnChanged;
            mWatcher.Changed += OnChanged;
            mWatcher.Renamed += OnRenamed;
            // A null queue is allowed; the handlers then enqueue nothing.
            mItems           = items;
        }

        public void Start() => mWatcher.EnableRaisingEvents = true;

        public void Stop() => mWatcher.EnableRaisingEvents = false;

        public void Dispose() => mWatcher?.Dispose();

        private void OnChanged(Object source, FileSystemEventArgs e)
        {
            var fi = new FileInfo(e.FullPath);
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    // Only the name, not the path, is queued, so equal names in different
                    // subfolders produce the same line.
                    mItems?.Enqueue("Created: " + fi.Name);
                    break;
                case WatcherChangeTypes.Changed:
                    mItems?.Enqueue("Changed: " + fi.Name);
                    break;
                case WatcherChangeTypes.Deleted:
                    mItems?.Enqueue("Deleted: " + fi.Name);
                    break;
            }

            return;
        }

        private void OnRenamed(Object source, RenamedEventArgs e)
        {
            var fi = new FileInfo(e.FullPath);
            // e.FullPath is the new path, so the line carries only the new name.
            mItems?.Enqueue("Renamed: " + fi.Name);
        }
    }
}
