/*
 * Keeps a local game client in step with the `client` table: it finds and moves files, checks them
 * by CRC or by size, and can copy one configured client folder over another. FoundClient runs
 * GenerationLocalFileList, which moves files left outside the game folder back into it and tidies
 * leftovers. It then calls UpdateDatabaseByHash, which sets `needUpdate` per row and finishes with
 * FindCompleteRFS. UpdateDatabaseBySize does the same check by file length against a separate
 * in-memory database. Progress and text reach listeners only through the ActionState and
 * Communication events; the counters in `_actionState` are shared by every step, so each step
 * resets them before counting.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Launcher.Models;
using Launcher.Models.Common;
using Launcher.Utils.Database;
using Launcher.ZIPLib;
using Ionic.Zip;
using Ionic.Zlib;

namespace Launcher.Utils.FileManager
{
    /// <summary>
    /// Has no thread handling of its own, so its public methods run on the caller's thread and
    /// raise their events there.
    /// </summary>
    internal class FileLocal
    {
        /// <summary>
        /// A single instance is reused for every file hashed in UpdateDatabaseByHash; its string
        /// result is compared directly with the `hash` column.
        /// </summary>
        private readonly CRC32 _hashCalc = new CRC32();
        /// <summary>
        /// The same object is passed with every Communication event, and SetMessage clears it after
        /// each raise, so listeners must copy its values while handling the event.
        /// </summary>
        public Communication _communication = new Communication { Public = "", System = "", Action = "" };
        /// <summary>
        /// Holds the current progress as Value out of MaxValue; GenerationLocalFileList,
        /// UpdateDatabaseByHash and UpdateDatabaseBySize each overwrite it.
        /// </summary>
        private ActionState _actionState;
        public event EventHandler<EventArgs<ActionState>> ActionState;
        private void OnActionState() => ActionState?.Invoke(this, new EventArgs<ActionState>(_actionState));
        public event EventHandler<EventArgs<Communication>> Communication;
        private void OnCommunication() => Communication?.Invoke(this, new EventArgs<Communication>(_communication));

        public FileLocal()
        {
            ClearStatusTransfer();
        }

        public void FoundClient()
        {
            GenerationLocalFileList();
        }

        private void ClearStatusTransfer()
        {
            _actionState = new ActionState { MaxValue = 0, Value = 0 };
        }

        /// <summary>
        /// Copies every file under the "pts" configured folder into the "main" one, keeping
        /// relative paths, then records the source client version for "main". Progress is sent as a
        /// total count followed by one step per file.
        /// </summary>
        public void CopyClient()
        {
            string source = Path.Combine(LauncherSettings.FolderLauncher, DatabaseSettings.GetConfig("folder", "pts"));
            string destination = Path.Combine(LauncherSettings.FolderLauncher, DatabaseSettings.GetConfig("folder", "main"));
            var list = new ObservableCollection<FileData>();

            // Process the list of files found in the directory.

            var sourceDirectory = new DirectoryInfo(source);
            // Builds the full recursive file list first, so the total sent next is known before
            // any copying starts.
            ScanDirectory(sourceDirectory, ref list);
            SetMessage("", list.Count.ToString(), "updateTotalProgressBarWithoutDb");
            if (list.Count > 0)
            {
                var i = 0;
                foreach (FileData file in list)
                {
                    i++;
                    SetMessage("", new FileInfo(file.Path).Name, "file");

                    // The destination is made by swapping the source folder prefix, for example
                    // source L\a and destination L\b turn L\a\data\x.dat into L\b\data\x.dat.
                    var destinationPath = file.Path.Replace(source, destination);
                    var directory = Path.GetDirectoryName(destinationPath);

                    if (directory != null)
                    {
                        // The directory is created before the skip checks, so a skipped file still
                        // leaves its folder behind in the destination.
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        var fileInfo = new FileInfo(file.Path);

                        // These per-install files are never copied, so the destination keeps its
                        // own copies of them.
                        if (fileInfo.Name == "R2.cfg" || fileInfo.Name == "rgc.auth" || fileInfo.Name == "lang.cfg" || fileInfo.Name == "CrashLog.txt" ||
                            fileInfo.Name == "CrashReport.dmp" || fileInfo.Name == "R2SafeMode.cfg")
                        {
                            continue;
                        }
                        else
                        {
                            if (fileInfo.DirectoryName != null)
                            {
                                var parentDirectory = new DirectoryInfo(fileInfo.DirectoryName);
                                // Only the immediate parent folder name is tested, so a file in
                                // screenshot\sub\ is still copied.
                                if (parentDirectory.Name == "Weber_log" || parentDirectory.Name == "gmark" || parentDirectory.Name == "smark" || parentDirectory.Name == "screenshot" ||
                                    parentDirectory.Name == "env")
                                {
                                    continue;
                                }
                            }
                        }

                        try
                        {
                            // Overwrites in place, so a source that cannot be read leaves the
                            // file in main as it was.
                            File.Copy(file.Path, destinationPath, true);
                        }

                        catch (Exception ex)
                        {
                            //brokern connection, missing SourceFile, DestinationPath too long, conflicts with a directory
                            SetMessage(DatabaseLogger.ExceptionMessage(200, "010", ex), "", "");
                        }
                    }

                    // Sends how many files have been gone through, skipped ones included, so the
                    // last file reports Count.
                    SetMessage("", i.ToString(), "updateProgressBarWithoutDb");
                }
            }

            // Runs even when the list is empty or some copies failed, because copy errors are only
            // reported and do not stop the method.
            var clientVersion = DatabaseSettings.GetClientVersionSource();
            R2Config.SetVersion(clientVersion.Original.ToString(), "main");

            SetMessage("", "", "installSuccess");
        }

        /// <summary>
        /// Walks every top-level row, pulls back any file still sitting outside the game folder,
        /// counts the files now present, and then runs the cleanup and hash steps in a fixed order.
        /// </summary>
        private void GenerationLocalFileList()
        {
            var oldFolders = new ObservableCollection<FolderModel>();

            SetMessage(App.GetLangString("LInstallClient"), App.GetLangString("LInstallClient"));

            // Only rows with `inrfs`='N' are walked; entries stored inside archives are handled
            // later through their parent row.
            var clientSqLiteCommand = DatabaseSettings.Query("SELECT * FROM `client` WHERE `inrfs`='N';");
            var clientSqLiteReader = clientSqLiteCommand.ExecuteReader();
            while (clientSqLiteReader.Read())
            {
                var filePath = Path.Combine(LauncherSettings.FolderLauncher, clientSqLiteReader["file"].ToString());
                var folder = Path.GetDirectoryName(filePath);

                if (!File.Exists(filePath))
                {
                    // The old location is the expected path with the game folder segment removed.
                    // With launcher folder L, game folder G and row G\data\a.dat, it checks
                    // L\data\a.dat and moves it to L\G\data\a.dat.
                    var replacePath = filePath.Replace(LauncherManager.GameFolder + "\\", "");

                    if (File.Exists(replacePath))
                    {
                        if (folder != null)
                        {
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }
                        }

                        try
                        {
                            File.Move(replacePath, filePath);
                        }
                        catch (Exception ex)
                        {
                            SetMessage(DatabaseLogger.ExceptionMessage(200, "010", ex));
                        }

                        // Each old directory is recorded once so DeleteFolders can check it after
                        // all moves are done.
                        if (!oldFolders.Any(x => x != null && x.Path == Path.GetDirectoryName(replacePath)))
                        {
                            oldFolders.Add(new FolderModel { Path = Path.GetDirectoryName(replacePath) });
                        }

                        // Counted even if the move failed, because the catch above only reports
                        // the error.
                        _actionState.MaxValue++;
                    }
                }
                else
                {
                    _actionState.MaxValue++;
                }
            }

            // Russian log text giving the number of files found; it goes out as a system message
            // only.
            SetMessage($"Закончили проход. Всего найдено файлов: {_actionState.MaxValue}");

            // The order matters: temporary folders are moved and stray files deleted before the
            // old folders are checked for emptiness, and hashing runs last on the files in their
            // final places.
            TransferTemporaryFolder();

            DeleteOldFile();

            DeleteFolders(oldFolders);

            UpdateDatabaseByHash();
        }

        /// <summary>
        /// Marks each top-level row `needUpdate`='N' when its file's CRC matches the stored hash.
        /// For archives it reloads their entry list into the buffer, then lets
        /// DatabaseSettings.CompareHash and FindCompleteRFS settle the rows inside archives.
        /// </summary>
        public void UpdateDatabaseByHash()
        {
            // Replaces the count gathered by GenerationLocalFileList with the number of top-level
            // rows, and starts the progress from zero.
            _actionState.MaxValue = DatabaseSettings.Count(DatabaseSettings.Query("SELECT COUNT(*) FROM `client` WHERE `inrfs`='N';"));
            _actionState.Value = 0;
            try
            {
                var clientSqLiteCommand = DatabaseSettings.Query("SELECT * FROM `client` WHERE `inrfs`='N';");
                var clientSqLiteReader = clientSqLiteCommand.ExecuteReader();

                SetMessage("", App.GetLangString("LPrepareClient"));

                while (clientSqLiteReader.Read())
                {
                    string hashMain = null;
                    string pathFile = clientSqLiteReader["file"].ToString();

                    // When one of these two config files exists locally, it is marked as current
                    // without hashing, so local edits to it are kept.
                    if (Path.GetFileName(pathFile) == "R2.cfg" ||
                        Path.GetFileName(pathFile) == "R2SafeMode.cfg")
                    {
                        if (File.Exists(Path.Combine(LauncherSettings.FolderLauncher, pathFile)))
                        {
                            DatabaseSettings.Query($"UPDATE `client` SET `needUpdate`='N' WHERE `file`='{EscapeSql(clientSqLiteReader["file"].ToString())}'", false);
                            continue;
                        }
                    }

                    var filePath = Path.Combine(LauncherSettings.FolderLauncher, pathFile);

                    SetMessage("", pathFile, "file");
                    try
                    {
                        // Archives are not hashed here, so hashMain stays null for them and they
                        // always take the else branch below.
                        if (Path.GetExtension(pathFile) != ".rfs")
                        {
                            hashMain = File.Exists(filePath) ? _hashCalc.Get(filePath) : null;
                        }
                    }
                    catch (Exception ex)
                    {
                        //Writing a file that is occupied by another process or the file does not exist
                        SetMessage(DatabaseLogger.ExceptionMessage(200, "011", ex));
                    }

                    // A missing file leaves hashMain null. The reader's ToString never yields
                    // null, so that row keeps its existing `needUpdate` value.
                    if (hashMain == clientSqLiteReader["hash"].ToString())
                    {
                        DatabaseSettings.Query($"UPDATE `client` SET `needUpdate`='N' WHERE `file`='{EscapeSql(clientSqLiteReader["file"].ToString())}'", false);
                        if (Path.GetExtension(pathFile) == ".rfs")
                        {
                            DatabaseSettings.Query("UPDATE `client` SET `needUpdate`='N' WHERE `parent`='" + EscapeSql(pathFile) + "'", false);
                        }
                    }
                    else
                    {
                        if (Path.GetExtension(pathFile) == ".rfs")
                        {
                            if (File.Exists(filePath))
                            {
                                // Refreshes the buffered entry list for an archive that exists but
                                // does not match, so CompareHash can judge its entries one by one.
                                LoadLocalContentRFS(pathFile);
                            }
                        }
                    }
                    _actionState.Value++;
                    OnActionState();
                }
            }
            catch (Exception ex)
            {
                //Failed to convert the file to the transfer folder
                SetMessage(DatabaseLogger.ExceptionMessage(200, "012", ex), DatabaseLogger.GetMessageError(200, "012", false), "transferFailed");
            }

            // Forces the bar to full even if the loop stopped early on an exception.
            _actionState.Value = _actionState.MaxValue;
            OnActionState();

            SetMessage("", "", "file");

            try
            {
                DatabaseSettings.CompareHash();
                FindCompleteRFS();
                SetMessage("", "", "transferSuccess");
            }
            catch (Exception ex)
            {
                SetMessage(DatabaseLogger.ExceptionMessage(200, "013", ex), DatabaseLogger.GetMessageError(200, "013", false), "transferFailed");
            }
        }
        /// <summary>
        /// For each top-level archive, decides whether the whole archive or only the changed
        /// entries should be fetched. When every child row needs an update, the children are
        /// cleared and the archive row keeps its flag; otherwise the archive row is cleared and the
        /// children keep theirs.
        /// </summary>
        private void FindCompleteRFS()
        {
            var sql = @"
                SELECT *, (
                    SELECT COUNT(`file`) FROM `client` WHERE `parent` = C.`file`
                ) AS `countFiles`, (
                    SELECT COUNT(`file`) FROM `client` WHERE `parent` = C.`file` AND `needUpdate`='Y'
                ) AS `countFilesDownload`
                FROM `client` C WHERE `inrfs`='N' AND `file` LIKE '%.rfs'";
            var clientSqLiteCommand = DatabaseSettings.Query(sql);
            var clientSqLiteReader = clientSqLiteCommand.ExecuteReader();

            while (clientSqLiteReader.Read())
            {
                var countFiles = Convert.ToInt32(clientSqLiteReader["countFiles"]);
                var countFilesDownload = Convert.ToInt32(clientSqLiteReader["countFilesDownload"]);

                var fileName = Path.GetFileName(clientSqLiteReader["file"].ToString());
                // If any of the listed language entries in gui.rfs needs an update, the whole
                // archive is treated as needing it.
                if (countFilesDownload > 0 && fileName == "gui.rfs")
                {
                    if (IsNeedUpdateParent("gui.rfs", new string[] { "LangPack.tsv", "LangPaRU.tsv", "LangPaKR.tsv" }))
                    {
                        countFilesDownload = countFiles;
                    }
                }

                // Any child with `needUpdate`='Y' and `needExtract`='N' also forces the whole
                // archive. LIKE '%name' matches any parent path ending in this archive's path.
                var sqlIsNeedUpdate = $"SELECT COUNT(*) as C FROM `client` WHERE `inrfs`='Y' AND `parent` LIKE '%{EscapeSql(clientSqLiteReader["file"].ToString())}' AND `needUpdate`='Y' AND `needExtract`='N'";
                var countSqLiteCommand = DatabaseSettings.Query(sqlIsNeedUpdate);
                using (var countSqLiteReader = countSqLiteCommand.ExecuteReader())
                {
                    if (countSqLiteReader.Read())
                    {
                        var countNeedUpdate = Convert.ToInt32(countSqLiteReader["C"].ToString());
                        if (countNeedUpdate > 0)
                        {
                            countFilesDownload = countFiles;
                        }
                    }
                }

                // An archive with no child rows has 0 == 0, so this branch runs, clears no rows,
                // and leaves the archive row's flag as it was.
                if (countFiles == countFilesDownload)
                {
                    DatabaseSettings.Query($"UPDATE `client` SET `needUpdate`='N' WHERE `parent`='{EscapeSql(clientSqLiteReader["file"].ToString())}'", false);
                }
                else
                {
                    DatabaseSettings.Query($"UPDATE `client` SET `needUpdate`='N' WHERE `file`='{EscapeSql(clientSqLiteReader["file"].ToString())}'", false);
                }
            }
        }

        /// <summary>
        /// Returns true on the first row under a parent ending in parentName that needs an update
        /// and whose file name is in files. An empty files array always gives false.
        /// </summary>
        private bool IsNeedUpdateParent(string parentName, string[] files)
        {
            var sql = "SELECT * FROM `client` WHERE `inrfs`='Y' AND `parent` LIKE '%" + EscapeSql(parentName) + "' AND `needUpdate`='Y'";
            var clientSqLiteCommand = DatabaseSettings.Query(sql);
            using (var clientSqLiteReader = clientSqLiteCommand.ExecuteReader())
            {
                while (clientSqLiteReader.Read())
                {
                    string file = Path.GetFileName(clientSqLiteReader["file"].ToString());
                    if (files.Length > 0)
                    {
                        if (files.Contains(file))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Size-based counterpart of the hash check, run on an in-memory database. A file is
        /// current when its length equals `size`, or `originalSize` for archives; a missing file
        /// leaves its row unchanged.
        /// </summary>
        public void UpdateDatabaseBySize(DatabaseMemory dbMemory)
        {
            var clientSqLiteCommand = dbMemory.Query("SELECT * FROM `client` WHERE `inrfs`='N';");
            var clientSqLiteReader = clientSqLiteCommand.ExecuteReader();

            SetMessage(App.GetLangString("LCheckClient"), App.GetLangString("LCheckClient"));
            _actionState.MaxValue = dbMemory.Count(dbMemory.Query("SELECT COUNT(*) FROM `client` WHERE `inrfs`='N';"));
            _actionState.Value = 0;

            OnActionState();
            while (clientSqLiteReader.Read())
            {
                var pathFile = clientSqLiteReader["file"].ToString();
                long sizeNeed = Path.GetExtension(pathFile) == ".rfs" ? Convert.ToInt64(clientSqLiteReader["originalSize"]) : Convert.ToInt64(clientSqLiteReader["size"]);

                SetMessage("", pathFile, "file");

                var filePath = Path.Combine(LauncherSettings.FolderLauncher, pathFile);

                if (File.Exists(filePath))
                {
                    var file = new FileInfo(filePath);
                    if (file.Length == sizeNeed)
                    {
                        dbMemory.Query("UPDATE `client` SET `needUpdate`='N' WHERE `file`='" + EscapeSql(pathFile) + "'", false);
                        if (Path.GetExtension(pathFile) == ".rfs")
                        {
                            dbMemory.Query("UPDATE `client` SET `needUpdate`='N' WHERE `parent`='" + EscapeSql(pathFile) + "'", false);
                        }
                    }
                    else
                    {
                        if (Path.GetExtension(pathFile) == ".rfs")
                        {
                            try
                            {
                                // For an archive whose size differs, each entry whose CRC matches
                                // its row is marked current. Entries with no row are removed from
                                // the archive before it is rewritten.
                                using (var zipFile = ZipFile.Read(filePath))
                                {

                                    // ToList takes a snapshot, so RemoveEntry inside the loop does
                                    // not disturb the enumeration.
                                    foreach (var zipEntry in zipFile.ToList())
                                    {

                                        var resultPath = Path.Combine(pathFile, zipEntry.FileName);

                                        var clientSqLiteCommandI = dbMemory.Query("SELECT * FROM `client` WHERE `file`='" + EscapeSql(resultPath) + "';");
                                        var clientSqLiteReaderI = clientSqLiteCommandI.ExecuteReader();

                                        if (clientSqLiteReaderI.Read())
                                        {
                                            // CRC is formatted as lowercase hex without padding,
                                            // for example 0x0A1B2C3D gives "a1b2c3d". Stored
                                            // hashes must use the same form to match, as
                                            // LoadLocalContentRFS does.
                                            if (string.Format("{0:x}", zipEntry.Crc) == clientSqLiteReaderI["hash"].ToString())
                                            {
                                                dbMemory.Query("UPDATE `client` SET `needUpdate`='N' WHERE `file`='" + EscapeSql(resultPath) + "'", false);
                                            }

                                        }
                                        else
                                        {

                                            zipFile.RemoveEntry(zipEntry.FileName);
                                        }
                                    }

                                    // Save rewrites the archive even when no entry was removed.
                                    zipFile.CompressionLevel = CompressionLevel.BestCompression;
                                    zipFile.Save();
                                }
                            }
                            catch (Exception ex)
                            {
                                //The file is occupied by another process or the file does not exist
                                SetMessage(DatabaseLogger.ExceptionMessage(200, "014", ex));
                            }
                        }
                    }
                }
                _actionState.Value++;
                OnActionState();
            }

            SetMessage("", "", "file");
        }

        /// <summary>
        /// Removes two named leftover files from the launcher folder. Both deletes share one try,
        /// so a failure on the first skips the second.
        /// </summary>
        private void DeleteOldFile()
        {
            try
            {
                if (File.Exists(Path.Combine(LauncherSettings.FolderLauncher, "Visual C++ v56.exe")))
                {
                    File.Delete(Path.Combine(LauncherSettings.FolderLauncher, "Visual C++ v56.exe"));
                }
                if (File.Exists(Path.Combine(LauncherSettings.FolderLauncher, "upd.exe")))
                {
                    File.Delete(Path.Combine(LauncherSettings.FolderLauncher, "upd.exe"));
                }
            }
            catch (Exception ex)
            {
                SetMessage(DatabaseLogger.ExceptionMessage(200, "015", ex));
            }
        }

        #region ClientActions
        /// <summary>
        /// Moves the listed runtime folders from the launcher root into the game folder. If the
        /// target already exists, Directory.Move throws, the error is reported, and the folder
        /// stays where it was.
        /// </summary>
        private void TransferTemporaryFolder()
        {
            string[] tempFolders = { "env", "gmark", "screenshot", "Weber_log" };

            foreach (var folder in tempFolders)
            {
                var path = Path.Combine(LauncherSettings.FolderLauncher, folder);
                if (!Directory.Exists(path))
                {
                    continue;
                }

                try
                {
                    Directory.Move(path, Path.Combine(LauncherSettings.FolderLauncher, LauncherManager.GameFolder, folder));
                }
                catch (Exception ex)
                {
                    SetMessage(DatabaseLogger.ExceptionMessage(200, "016", ex));
                }
            }
        }
        /// <summary>
        /// Replaces the buffered entry list for one archive with its current contents. The buffer
        /// is cleared only after the archive opens, so an unreadable archive keeps its old buffer.
        /// </summary>
        private void LoadLocalContentRFS(string path)
        {
            try
            {
                var filePath = Path.Combine(LauncherSettings.FolderLauncher, path);
                using (var zipFile = ZipFile.Read(filePath))
                {
                    DatabaseSettings.ClearRFSBuffer(path);
                    foreach (var zipEntry in zipFile)
                    {
                        // Converts to Unix seconds. An entry modified at 1970-01-02 00:00 UTC
                        // gives 86400.
                        var lastModified = (long)(zipEntry.LastModified.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                        var fileBuffer = new FileBuffer
                        {
                            File = zipEntry.FileName,
                            Size = zipEntry.UncompressedSize,
                            FilePath = Path.Combine(path, zipEntry.FileName),
                            Hash = $"{zipEntry.Crc:x}",
                            LastModified = lastModified
                        };
                        DatabaseSettings.AddInRFSBuffer(path, fileBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                //The file is occupied by another process or the file does not exist
                SetMessage(DatabaseLogger.ExceptionMessage(200, "017", ex));
            }
        }
        /// <summary>
        /// Deletes each recorded old folder, with all its subfolders, only when no files remain
        /// anywhere beneath it. Folders holding only empty subfolders count as empty.
        /// </summary>
        private void DeleteFolders(ObservableCollection<FolderModel> folders)
        {
            if (folders.Count <= 0) return;
            foreach (FolderModel folder in folders)
            {
                SetMessage($"Проверяем папку перед удалением {folder.Path}");
                if (!Directory.Exists(folder.Path))
                {
                    continue;
                }

                try
                {
                    // An exception from GetDirectories inside the walk is caught below, and that
                    // folder is kept.
                    int count = WalkDirectoryTree(new DirectoryInfo(folder.Path));

                    if (count != 0)
                    {
                        continue;
                    }

                    Directory.Delete(folder.Path, true);
                }
                catch (Exception ex)
                {
                    //The folder is occupied by another process or access is denied
                    SetMessage(DatabaseLogger.ExceptionMessage(200, "020", ex));
                }
            }
        }
        /// <summary>
        /// Recursively counts files, not directories, under root. If listing files at a level
        /// fails, that level and everything below it count as zero.
        /// </summary>
        private int WalkDirectoryTree(DirectoryInfo root)
        {
            FileInfo[] files = null;

            // First, process all the files directly under this folder
            try
            {
                files = root.GetFiles("*.*");
            }
            // This is thrown if even one of the files requires permissions greater
            // than the application provides.

            catch (UnauthorizedAccessException ex)
            {
                //File access rights error
                SetMessage(DatabaseLogger.ExceptionMessage(200, "018", ex));
            }
            catch (DirectoryNotFoundException ex)
            {
                //Folder not found
                SetMessage(DatabaseLogger.ExceptionMessage(200, "019", ex));
            }

            var countFiles = 0;
            if (files == null) return countFiles;
            countFiles += files.Count();

            // Now find all the subdirectories under this directory.
            var subDirs = root.GetDirectories();
            countFiles += subDirs.Sum(WalkDirectoryTree);

            return countFiles;
        }
        /// <summary>
        /// Appends every file under root to files, depth first. A folder whose listing fails adds
        /// nothing and is not descended into, because both arrays stay null.
        /// </summary>
        private void ScanDirectory(DirectoryInfo root, ref ObservableCollection<FileData> files)
        {
            FileInfo[] itemsFile = null;
            DirectoryInfo[] itemsDirectory = null;
            // First, process all the files directly under this folder
            try
            {
                itemsFile = root.GetFiles("*.*");
                itemsDirectory = root.GetDirectories();
            }
            // This is thrown if even one of the files requires permissions greater
            // than the application provides.

            catch (UnauthorizedAccessException ex)
            {
                //File access rights error
                SetMessage(DatabaseLogger.ExceptionMessage(200, "018", ex));
            }
            catch (DirectoryNotFoundException ex)
            {
                //Folder not found
                SetMessage(DatabaseLogger.ExceptionMessage(200, "019", ex));
            }

            if (itemsFile != null)
            {
                foreach (var fileName in itemsFile)
                {
                    files.Add(new FileData(fileName));
                }
            }

            if (itemsDirectory == null) return;
            foreach (var subDir in itemsDirectory)
            {
                ScanDirectory(subDir, ref files);
            }
        }
        #endregion
        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals, so it's becomes it''s; null
        /// returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Fills the shared message object, raises Communication, and then nulls all three fields.
        /// Exceptions thrown by handlers are swallowed so that reporting never stops the calling
        /// step.
        /// </summary>
        void SetMessage(string system, string publicMessage = "", string action = "")
        {
            _communication.System = system;
            _communication.Public = publicMessage;
            _communication.Action = action;
            try
            {
                OnCommunication();
            }
            catch (Exception)
            {
                // ignored
            }
            _communication.System = null;
            _communication.Public = null;
            _communication.Action = null;
        }
        /// <summary>
        /// Sets all three progress fields at once and raises ActionState; a null message becomes an
        /// empty string.
        /// </summary>
        private void SetActionState(int value, int maxValue = 0, string message = null)
        {
            _actionState.Value = value;
            _actionState.MaxValue = maxValue;
            _actionState.Message = message ?? "";
            OnActionState();
        }
    }
}
