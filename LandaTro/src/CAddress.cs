/*
 * Stores a postal and contact address as strings and writes, indexes, splits and compares it.
 * Reset sets each field to an empty string, so a new address holds no null field. WriteTec emits
 * the address as numbered lines, and GetIndexedValue and SetIndexedValue give index access to four
 * fields. SetPlzAndOrt fills PLZ and Ort from a combined string, and Compare reports the first
 * difference through MsgBox.ShowFErr.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MProgUtils;

namespace LandaTro
{
    public class CAddress
    {
        public string Name1;
        public string Name2;
        public string Strasse;
        public string PLZAndOrt;
        public string PLZ;
        public string Ort;
        public string Land;
        public string Tel;
        public string Fax;
        public string Mail;

        public CAddress()
        {
            Reset();
        }

        public void Reset()
        {
            Name1 = "";
            Name2 = "";
            Strasse = "";
            PLZAndOrt = "";
            Land = "";
            Tel = "";
            Fax = "";
            Mail = "";
            PLZ = "";
            Ort = "";
        }
        /// <summary>
        /// Writes a "; comment:" header followed by eight "$n value" lines numbered from baseind;
        /// with baseind 10 the lines run from $10 for Name1 to $17 for Mail. PLZ and Ort are not
        /// written, only the combined PLZAndOrt.
        /// </summary>
        public void WriteTec(StreamWriter sw, string comment, int baseind)
        {
            sw.WriteLine("; {0}:", comment);
            int i = 0;
            sw.WriteLine("${0} {1}", baseind + i++, Name1);
            sw.WriteLine("${0} {1}", baseind + i++, Name2);
            sw.WriteLine("${0} {1}", baseind + i++, Strasse);
            sw.WriteLine("${0} {1}", baseind + i++, PLZAndOrt);
            sw.WriteLine("${0} {1}", baseind + i++, Land);
            sw.WriteLine("${0} {1}", baseind + i++, Tel);
            sw.WriteLine("${0} {1}", baseind + i++, Fax);
            sw.WriteLine("${0} {1}", baseind + i++, Mail);
        }
        /// <summary>
        /// Index 0 is Name1, 1 is Strasse, 2 is PLZ and 3 is Ort; any other index returns an error
        /// text instead of a field value.
        /// </summary>
        public string GetIndexedValue(int i)
        {
            if (i == 0) return Name1;
            else if (i == 1) return Strasse;
            else if (i == 2) return PLZ;
            else if (i == 3) return Ort;
            else return "Wrongval in GetIndexedValue()";
        }
        /// <summary>
        /// Uses the same index mapping as GetIndexedValue; any other index changes nothing and
        /// shows a message box.
        /// </summary>
        public void SetIndexedValue(string val, int i)
        {
            if (i == 0)
                Name1 = val;
            else if (i == 1)
                Strasse = val;
            else if (i == 2)
                PLZ = val;
            else if (i == 3)
                Ort = val;
            else
                MessageBox.Show("Wrong index in Setindexedvalue");
        }

        /// <summary>
        /// Splits on single spaces: "12345 Berlin" gives PLZ "12345" and Ort "Berlin". With three
        /// or more parts, the first part becomes PLZ and each later part is appended to Ort
        /// followed by a space. With a single part, PLZ and Ort keep their previous values.
        /// </summary>
        public void SetPlzAndOrt(string plzAndOrt)
        {
            PLZAndOrt = plzAndOrt;
            string[] split = plzAndOrt.Split(' ');
            int len = split.Length;
            if (len > 2)
            {
                PLZ = split[0];
                Ort = "";
                for (int i = 1; i < len; i++)
                {
                    Ort = Ort + split[i] + " ";
                }               
            }
            if (split.Length == 2)
            {
                PLZ = split[0];
                Ort = split[1];
            }
        }

        public bool Compare(CAddress other, bool differenttypes)
        {
            if (Name1 != other.Name1)
                return MsgBox.ShowFErr("Addr Name1 difference");
            if (Name2 != other.Name2)
                return MsgBox.ShowFErr("Addr Name2 difference");
            if (Strasse != other.Strasse)
                return MsgBox.ShowFErr("Addr Strasse difference");
            
            // With differenttypes, the separate PLZ and Ort are skipped, while the combined
            // PLZAndOrt below is still compared.
            if (!differenttypes)
            {
                if (PLZ != other.PLZ)
                    return MsgBox.ShowFErr("Addr PLZ difference");
                if (Ort != other.Ort)
                    return MsgBox.ShowFErr("Addr Ort difference");
            }

            if (PLZAndOrt != other.PLZAndOrt)
                return MsgBox.ShowFErr("Addr PLZAndOrt difference");
            if (Land != other.Land)
                return MsgBox.ShowFErr("Addr Land difference");
            if (Tel != other.Tel)
                return MsgBox.ShowFErr("Addr Tel difference");
            if (Fax != other.Fax)
                return MsgBox.ShowFErr("Addr Fax difference");
            if (Mail != other.Mail)
                return MsgBox.ShowFErr("Addr Mail difference");

            return true;
        }

    }
}
