using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MProgUtils
{
    public static class MsgBox
    {
        public static void Show(string text)
        {
            MessageBox.Show(text);
        }

        public static void ShowF(string format, params object[] args)
        {
            MessageBox.Show(Format(format, args));
        }

        /// <summary>
        /// Shows the text as an error and returns false, so that a check can return its result.
        /// </summary>
        public static bool ShowFErr(string format, params object[] args)
        {
            MessageBox.Show(Format(format, args), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(format, args);
        }
    }

    /// <summary>
    /// Settings under HKEY_CURRENT_USER\&lt;root&gt;.
    /// </summary>
    public static class RegMgr
    {
        static string root = "unknown";

        public static void SetRegRoot(string regroot)
        {
            root = regroot;
        }

        public static string GetRegRoot()
        {
            return root;
        }

        public static int ReadInt(string name, int def)
        {
            object val = Read(name);
            return val != null && int.TryParse(val.ToString(), out int ret) ? ret : def;
        }

        public static string ReadStr(string name, string def)
        {
            object val = Read(name);
            return val == null ? def : val.ToString();
        }

        public static void WriteInt(string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(root))
                key.SetValue(name, value, RegistryValueKind.DWord);
        }

        static object Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(root))
                return key?.GetValue(name);
        }
    }

    /// <summary>
    /// Translations. The texts in the code are the keys (language 0); Translations.txt holds each
    /// key with its text in the further languages, separated by tabs. A text with no entry stays as
    /// written.
    /// </summary>
    public static class XL
    {
        static Dictionary<string, string[]> table;
        static readonly Dictionary<Control, string> originals = new Dictionary<Control, string>();

        public static string T(string text)
        {
            return T(text, RegMgr.ReadInt("LangIndex", 0));
        }

        static string T(string text, int lang)
        {
            if (table == null) Load();
            if (lang <= 0 || !table.TryGetValue(text, out string[] tr) || lang > tr.Length) return text;
            return tr[lang - 1];
        }

        static void Load()
        {
            table = new Dictionary<string, string[]>();
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("LandaTro.Translations.txt"))
            using (StreamReader rd = new StreamReader(s))
            {
                string line;
                while ((line = rd.ReadLine()) != null)
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length > 1) table[parts[0]] = parts.Skip(1).ToArray();
                }
            }
        }

        /// <summary>
        /// Puts the texts of a form's controls and tool strip items into a language: the stored
        /// LangIndex, or lang when setlang is set. The texts as designed are kept as the keys.
        /// </summary>
        public static void MainDlg(Form form, bool setlang, int lang)
        {
            if (!setlang) lang = RegMgr.ReadInt("LangIndex", 0);
            Translate(form, lang);
        }

        static void Translate(Control ctl, int lang)
        {
            if (!originals.ContainsKey(ctl)) originals[ctl] = ctl.Text;
            ctl.Text = T(originals[ctl], lang);
            if (ctl is ToolStrip strip)
                foreach (ToolStripItem item in strip.Items)
                {
                    if (item.Tag == null) item.Tag = new[] { item.Text, item.ToolTipText };
                    if (item.Tag is string[] keys)
                    {
                        item.Text = T(keys[0], lang);
                        item.ToolTipText = keys[1] == null ? null : T(keys[1], lang);
                    }
                }
            foreach (Control child in ctl.Controls) Translate(child, lang);
        }
    }

    public static class Util
    {
        public static bool EnsureFolder(string dir)
        {
            try
            {
                Directory.CreateDirectory(dir);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when a file can be created in the folder of path.
        /// </summary>
        public static bool CanWriteTo(string path)
        {
            string probe = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static double GetDouble(string text, double def)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double ret) ? ret : def;
        }

        /// <summary>
        /// The chosen file, or null when the dialog is cancelled.
        /// </summary>
        public static string OpenFileDlg(string filter, string title, string dir)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = filter, Title = title, InitialDirectory = dir })
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
        }

        public static string GetExePath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
