/*
 * Copies one row of a SQLite reader into a read-only object. Numeric columns go through Convert,
 * and the three flag columns become true only for the exact string "Y", so "y" or "N" give false.
 * Text columns fall back to "". A null reader makes every ?. chain yield null:
 * Convert.ToInt32(null) is 0, null == "Y" is false, and null ?? "" is "". The result is zeros,
 * false values and empty strings.
 */
namespace Launcher.Models
{
    using Launcher.Utils.Database;
    using System;

    public class DBClientFile
    {
        public DBClientFile(System.Data.SQLite.SQLiteDataReader row)
        {
            Id = Convert.ToInt32(row?["id"]);
            Attempt = Convert.ToInt32(row?["attempt"]);
            SetId = Convert.ToInt32(row?["setId"]);
            Size = Convert.ToInt64(row?["size"]);
            OriginalSize = Convert.ToInt64(row?["originalSize"]);
            DownloadSize = Convert.ToInt64(row?["downloadSize"]);
            InRFS = row?["inRFS"].ToString() == "Y";
            NeedUpdate = row?["needUpdate"].ToString() == "Y";
            NeedExtract = row?["needExtract"].ToString() == "Y";
            File = row?["file"].ToString() ?? "";
            Parent = row?["parent"].ToString() ?? "";
            Hash = row?["hash"].ToString() ?? "";
            Status = row?["status"].ToString() ?? "";
        }

        public int Id { get; }
        public int Attempt { get; }
        public string File { get; }
        public string Parent { get; }
        public bool InRFS { get; }
        public long Size { get; }
        public int SetId { get; }
        public long OriginalSize { get; }
        public string Hash { get; }
        public string Status { get; }
        public long DownloadSize { get; }
        public bool NeedUpdate { get; }
        public bool NeedExtract { get; }
    }
}
