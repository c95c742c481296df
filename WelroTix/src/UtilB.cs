using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelroTix {
    public static class UtilB {
        /// <summary>
        /// The carpet files of a folder, sorted: the .tec files, and the .pxml files with pxml.
        /// </summary>
        public static List<string> Find_Tec_Pxml(string folder, bool tec = true, bool pxml = false) {
            if (!Directory.Exists(folder)) return new List<string>();
            var found = new List<string>();
            if (tec) found.AddRange(Directory.GetFiles(folder, "*.tec"));
            if (pxml) found.AddRange(Directory.GetFiles(folder, "*.pxml"));
            return found.OrderBy(f => f).ToList();
        }
    }
}
