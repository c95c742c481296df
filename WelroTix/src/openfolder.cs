/*
 * A fixed-size dialog that asks for a folder path. The public target text box holds the answer,
 * typed in or filled by the "..." button from a folder picker. OK and Cancel close the dialog with
 * their DialogResult, and through AcceptButton and CancelButton, Enter and Escape do the same.
 */
using System;
using System.Windows.Forms;
using MProgUtils;

namespace WelroTix {
    /// <summary>
    /// Asks for a folder: typed into target, or chosen with Browse.
    /// </summary>
    public class openfolder : Form {
        public TextBox target = new TextBox { Left = 10, Top = 12, Width = 330 };

        public openfolder() {
            Text = "Open folder";
            ClientSize = new System.Drawing.Size(440, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var browse = new Button { Text = "...", Left = 350, Top = 10, Width = 80 };
            browse.Click += Browse_Click;
            var ok = new Button { Text = "OK", Left = 260, Top = 45, Width = 80, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = XL.T("Abbrechen"), Left = 350, Top = 45, Width = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { target, browse, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void Browse_Click(object sender, EventArgs e) {
            // The picker opens at whatever path is already typed. Its choice replaces the text
            // only when the picker is confirmed with OK.
            using (var dlg = new FolderBrowserDialog { SelectedPath = target.Text }) {
                if (dlg.ShowDialog(this) == DialogResult.OK) target.Text = dlg.SelectedPath;
            }
        }
    }
}
