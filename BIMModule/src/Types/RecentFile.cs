/*
 * Records a file path with the time it was last opened, orders entries by that time and labels
 * them by file name.
 */
using System;
using System.IO;

namespace BIMModule.Types
{
    public class RecentFile : IComparable<RecentFile>
    {
        public string Path { get; set; }
        public DateTime LastOpened { get; set; }

        public RecentFile(string path, DateTime lastOpened)
        {
            this.Path = path;
            this.LastOpened = lastOpened;
        }

        /// <summary>
        /// Sorts by LastOpened ascending; a null other returns 404, a positive result, so this
        /// entry ranks after null.
        /// </summary>
        public int CompareTo(RecentFile? other)
        {
            if (other == null || other is null) return 404;

            return this.LastOpened.CompareTo(other.LastOpened);
        }

        public string GetFileName()
        {
            // A missing file yields the fixed name non_existing_file, so ToString still produces a
            // label.
            if (File.Exists(Path))
            {
                FileInfo fInfo = new FileInfo(Path);
                return fInfo.Name;
            }
            else
            {
                return "non_existing_file";
            }
        }

        public override string ToString()
        {
            return LastOpened.ToString() + "_" + GetFileName();
        }
    }
}
