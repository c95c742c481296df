/*
 * A dialog that picks the language, German at index 0 or English at index 1. It opens at the index
 * stored under LangIndex through RegMgr, which is 0 when nothing is stored. The chosen index is
 * written back only when OK is clicked; Cancel or Escape stores nothing.
 */
using System.Windows.Forms;
using MProgUtils;

namespace WelroTix {
    /// <summary>
    /// Sets the language (RegMgr's LangIndex) that XL translates into.
    /// </summary>
    public class settingsdlg : Form {
        public ComboBox language = new ComboBox { Left = 100, Top = 12, Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };

        public settingsdlg() {
            Text = XL.T("Einstellungen");
            ClientSize = new System.Drawing.Size(270, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            language.Items.AddRange(new object[] { "Deutsch", "English" });
            // Min keeps a stored index past the end of the list in range: a stored 5 shows index
            // 1, English.
            language.SelectedIndex = System.Math.Min(RegMgr.ReadInt("LangIndex", 0), language.Items.Count - 1);
            var ok = new Button { Text = "OK", Left = 80, Top = 45, Width = 80, DialogResult = DialogResult.OK };
            // The index is written in the Click handler, so it is already stored when the dialog
            // returns OK.
            ok.Click += (s, e) => RegMgr.WriteInt("LangIndex", language.SelectedIndex);
            var cancel = new Button { Text = XL.T("Abbrechen"), Left = 170, Top = 45, Width = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = XL.T("Sprache"), Left = 10, Top = 15, Width = 85 }, language, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
