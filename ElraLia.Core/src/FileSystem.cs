/*
 * Writes, copies and moves files so that an existing destination is replaced, kept as a backup or
 * left alone, according to the CycleOrder in a PromoteFileState. CommitDataToFile stages a stream
 * in the state's src file and then calls PromoteFile; CopyFolder, CopyFile and MoveFile also end
 * in PromoteFile. PromoteFile picks a numbered backup name, creates the destination folder, and
 * then moves or copies depending on whether moving is allowed and whether source and destination
 * share a root.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public static class FileSystem
    {
        /// <summary>
        /// Copies all of src from position 0 into the staging file fileState.src, then promotes it
        /// to fileState.dst. On any failure the staging file is deleted, ignoring delete errors,
        /// and the exception is rethrown; src's position is restored either way. With a token,
        /// copying uses a 1 MiB buffer and can be cancelled.
        /// </summary>
        public static async Task CommitDataToFile(Stream src, PromoteFileState fileState, CancellationToken? cancel)
        {
            var initialSrcPosition = src.Position;

            try
            {
                using (var tempDst = fileState.src.Create())
                {
                    src.Position = 0;

                    if (cancel != null)
                        await src.CopyToAsync(tempDst, 1024 * 1024, cancel.Value);
                    else
                        await src.CopyToAsync(tempDst);
                }

                PromoteFile(fileState);
            }
            catch
            {
                try { fileState.src?.Delete(); } catch { }
                throw;
            }
            finally
            {
                src.Position = initialSrcPosition;
            }
        }

        /// <summary>
        /// Recurses through subfolders, copying each file with the same cycle order; source files
        /// are never moved.
        /// </summary>
        public static void CopyFolder(DirectoryInfo src, DirectoryInfo dst, CycleOrder cycleOrder)
        {
            foreach (var file in src.GetFiles())
                CopyFile(new PromoteFileState() { src = file, dst = new FileInfo(Path.Combine(dst.FullName, file.Name)), order = cycleOrder});

            foreach (var folder in src.GetDirectories())
                CopyFolder(folder, new DirectoryInfo(Path.Combine(dst.FullName, folder.Name)), cycleOrder);
        }

        /// <summary>
        /// Deletes the original path after promotion because the copy branches of PromoteFile leave
        /// it in place; delete errors are ignored.
        /// </summary>
        public static void MoveFile(PromoteFileState state)
        {
            var srcPath = state.src.FullName;
            PromoteFile(state);
            try { File.Delete(srcPath); } catch { }
        }

        public static void CopyFile(PromoteFileState state)
        {
            PromoteFile(state, false);
        }

        /// <summary>
        /// canMove false forces the copy branches and keeps state.src in place.
        /// </summary>
        public static void PromoteFile(PromoteFileState state, bool canMove = true)
        {
            // The backup search starts at dst itself and tries numbered names until a free path is
            // found; Name already includes the extension, so a taken report.txt yields
            // report.txt-1.txt, then report.txt-2.txt.
            var priorFileInfo = new FileInfo(state.dst.FullName);

            var newBackupFileInfo = new FileInfo(priorFileInfo.FullName);

            int backupNumber = 0;
            while (newBackupFileInfo.Exists)
            {
                ++backupNumber;
                newBackupFileInfo = new FileInfo(Path.Combine(state.dst.DirectoryName, $@"{state.dst.Name}-{backupNumber}{state.dst.Extension}"));
            }

            // Creates the destination folder before any branch writes into it.
            state.dst.Directory?.Create();

            switch (state.order)
            {
                // The new file replaces dst unless dst already holds the same data (same SHA-1).
                case CycleOrder.GetSha1ThenWrite:
                    if (!priorFileInfo.Exists || !SHA1.VerifyHash(priorFileInfo, SHA1.CreateHash(state.src)))
                        state.src.CopyTo(state.dst.FullName, true);
                    if (canMove)
                        state.src.Delete();
                    break;
                case CycleOrder.AppendMoveAndDelete:
                    // A move is used only when moving is allowed and both paths share a root,
                    // compared case-insensitively (C:\ matches c:\); otherwise the source is
                    // copied and left in place.
                    if (canMove && (string.Compare(state.src.Directory?.Root.Name, state.dst.Directory?.Root.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        // An existing dst is renamed to the free numbered backup, so each
                        // promotion keeps one more old version.
                        if (priorFileInfo.Exists)
                            priorFileInfo.MoveTo(newBackupFileInfo.FullName);

                        state.src.MoveTo(state.dst.FullName);
                    }
                    else
                    {
                        // Across roots the old dst is copied to the backup and then deleted, so
                        // the non-overwriting CopyTo below can create dst.
                        if (priorFileInfo.Exists)
                        {
                            var oldFileRef = new FileInfo(priorFileInfo.FullName);
                            priorFileInfo.CopyTo(newBackupFileInfo.FullName);
                            try { oldFileRef.Delete(); } catch { }
                        }

                        state.src.CopyTo(state.dst.FullName);
                    }
                    break;
                // Append never replaces dst: the source goes to the first free name, which is dst
                // itself when dst does not exist, else the next numbered backup.
                case CycleOrder.Append:
                    if (canMove && (string.Compare(state.src.Directory?.Root.Name, newBackupFileInfo.Directory?.Root.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0))
                        state.src.MoveTo(newBackupFileInfo.FullName);
                    else
                        state.src.CopyTo(newBackupFileInfo.FullName);
                    break;
                // Keeps a single backup, named dst plus .bak, replacing any earlier one.
                case CycleOrder.ParallelAppendMoveAndDelete:
                    if (canMove && (string.Compare(state.src.Directory?.Root.Name, state.dst.Directory?.Root.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        if (priorFileInfo.Exists)
                        {
                            File.Delete(Path.Combine(priorFileInfo.DirectoryName, $@"{priorFileInfo.Name}.bak"));
                            priorFileInfo.MoveTo(Path.Combine(priorFileInfo.DirectoryName, $@"{priorFileInfo.Name}.bak"));
                        }
                        state.src.MoveTo(state.dst.FullName);
                    }
                    else
                    {
                        if (priorFileInfo.Exists)
                        {
                            var oldFileRef = new FileInfo(priorFileInfo.FullName);
                            priorFileInfo.CopyTo(Path.Combine(priorFileInfo.DirectoryName, $@"{priorFileInfo.Name}.bak"), true);
                            try { oldFileRef.Delete(); } catch { }
                        }

                        state.src.CopyTo(state.dst.FullName);
                    }
                    break;
                // Backs up dst as AppendMoveAndDelete does, then deletes that backup once the new
                // file is in place, so no old version remains when the delete succeeds.
                case CycleOrder.ParallelAppendMoveParallelAppendMoveAndDelete:
                    var wasMoved = false;
                    if (canMove && (string.Compare(state.src.Directory?.Root.Name, state.dst.Directory?.Root.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        if (priorFileInfo.Exists)
                        {
                            priorFileInfo.MoveTo(newBackupFileInfo.FullName);
                            wasMoved = true;
                        }
                        state.src.MoveTo(state.dst.FullName);
                    }
                    else
                    {
                        if (priorFileInfo.Exists)
                        {
                            var oldFileRef = new FileInfo(priorFileInfo.FullName);
                            priorFileInfo.CopyTo(newBackupFileInfo.FullName);
                            wasMoved = true;
                            try { oldFileRef.Delete(); } catch { }
                        }

                        state.src.CopyTo(state.dst.FullName);
                    }

                    if (wasMoved)
                        try { newBackupFileInfo.Delete(); } catch { }
                    break;
            }
        }
    }
}
