/*
 * Wraps one file path together with display decorations and an attached Carpet. The original path
 * is fixed at construction. Prefix, subdirectory text, suffix, reduced path and Carpet start empty
 * or null and are filled through setters. ToString joins the decorations around the bare file
 * name, and the two "Red" getters derive their paths in different ways.
 */
using System.IO;

namespace LandaTro
{
    public class CarpFile
    {
        private string prefix;
        private string suffix;
        private string subdi;
        private Carpet cp;
        private string fwpath;
        /// <summary>
        /// Empty until SetRedPath is called; RedFilewPath treats an empty value as unset.
        /// </summary>
        private string redfwpath;
        public CarpFile(string pathe)
        {
            fwpath = pathe;
            prefix = "";
            suffix = "";
            redfwpath = "";
            subdi = "";
            cp = null;
        }
        public void SetRedPath(string redp)
        {
            redfwpath = redp;
        }
        public string GetOriginalDir()
        {
            return Path.GetDirectoryName(fwpath);
        }
        public void SetSubDir(string sudi)
        {
            subdi = sudi;
        }
        public string GetRedDirectory()
        {
            return GetOriginalDir() + "\\Red";
        }
        /// <summary>
        /// Built from the original path only and ignores redfwpath, so C:\a\b.tec gives
        /// C:\a\Red\b.tec.
        /// </summary>
        public string GetRedFilewPath()
        {
            return GetRedDirectory() + "\\" + Path.GetFileName(fwpath);
        }
        public void SetPrefix(string prefx)
        {
            prefix = prefx;
        }
        public void SetSuffix(string suffx)
        {
            suffix = suffx;
        }
        public string GetPrefix()
        {
            return prefix;
        }
        public override string ToString()
        {
            // The parts are joined without separators, so any spacing or backslash must already be
            // part of prefix, subdi or suffix.
            return prefix + subdi + Path.GetFileName(fwpath) + suffix;
        }
        public string FileNamwoExt()
        {
            return Path.GetFileNameWithoutExtension(fwpath);
        }
        public string OnlyPath()
        {
            return Path.GetDirectoryName(fwpath);
        }
        public void SetCarpet(Carpet cpin)
        {
            cp = cpin;
        }
        public Carpet GetCarpet()
        {
            return cp;
        }
        public string FilewPath()
        {
            return fwpath;
        }
        public string RedFilewPath()
        {
            // Falls back to the original path until SetRedPath stores a non-empty value.
            if (redfwpath == "")
                return fwpath;
            return redfwpath;
        }
    }
}
