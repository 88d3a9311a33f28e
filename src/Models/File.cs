/*
 * Plain data holders for the file and download pipeline. FileLoading tracks one file as Bytes done
 * out of AllBytes, along with a status. FileBuffer and FileDownload describe a file by name, path,
 * hash and sizes, and FileDownload adds its address. DownloadState groups FileLoading entries
 * under an Id with a byte total. StatusTransferClient counts files and transferred files and holds
 * two messages.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using Launcher.Utils.Database;

namespace Launcher.Models
{
    public class FileLoading
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public long Bytes { get; set; }
        public long AllBytes { get; set; }
        public string Status { get; set; }
    }

    public class FileBuffer
    {
        public string ID { get; set; }
        public string File { get; set; }
        public string FilePath { get; set; }
        public string ParentPath { get; set; }
        public string Hash { get; set; }
        public long LastModified { get; set; }
        public long Size { get; set; }
        public long OriginalSize { get; set; }
    }

    public class FileDownload
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public long OriginalSize { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Holds the address as both a string and a Uri, and nothing in this class keeps the two in
        /// step.
        /// </summary>
        public Uri URI { get; set; }
    }

    public class DownloadState
    {
        /// <summary>
        /// A public field, not a property, created per instance. The collection signals additions
        /// and removals, but not changes to the properties of a FileLoading, which has no change
        /// notification.
        /// </summary>
        public ObservableCollection<FileLoading> Files = new ObservableCollection<FileLoading>();
        public int Id { get; set; }
        public long TotalBytes { get; set; }
    }

    public class StatusTransferClient
    {
        public int CountFiles { get; set; }
        public int CountTransferFiles { get; set; }
        public string Message { get; set; }
        public string PublicStatus { get; set; }
    }
}
