/*
 * Drives the Redform main window through xUnit tests on the single STA thread of ModalDialogs,
 * reaching its private handlers and fields by reflection. Each test writes small .tec files into
 * its own temporary folder, runs its steps inside WithForm, and then checks the files written, the
 * list box items, the status label and the two SVG layers. ModalDialogs closes or answers any
 * modal window the steps raise and returns the text each one held, so a test can assert how many
 * appeared and what they said.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LandaTro.Tests;
using Svg;
using SVGCREA;
using Xunit;

namespace WelroTix.Tests
{
    public class RedformTests
    {
        // Kept after the test: the converted files stay listed in TecConverter.files.
        readonly string dir = Path.Combine(Path.GetTempPath(), "welrotix-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder, and
        /// the registry root is set before any Redform is created.
        /// </summary>
        public RedformTests()
        {
            Directory.CreateDirectory(dir);
            MProgUtils.RegMgr.SetRegRoot(@"Software\WelroTixTests");
        }

        string MakeTec(int nr)
        {
            string path = Path.Combine(dir, "c" + nr + ".tec");
            var lines = new List<string> { "; spiraldiam: 0.012", "; spirallen: 1.2", "#NR " + nr, "#LFDNR " + nr, "#OFFSET 2000" };
            // The rows' second column steps by 150, so the eight rows hold 0, 150, … 1050, and the
            // last row gives the 1050/6000mm text that ShowOne_ListsAndDrawsTheFile expects.
            for (int i = 0; i < 8; i++) lines.Add($"0 {i * 150} 6000 12 {nr}");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Invoke wraps any exception from the handler in TargetInvocationException, which CloseAll
        /// wraps once more and rethrows on the test thread.
        /// </summary>
        static object Call(Redform f, string method, params object[] args) =>
            typeof(Redform).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, args);

        /// <summary>
        /// The cast throws if the field holds another type, and a misspelled name makes GetField
        /// return null, so GetValue throws.
        /// </summary>
        static T Field<T>(Redform f, string name) =>
            (T)typeof(Redform).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        /// <summary>Opens the main window as the program does, runs the steps, closes it.</summary>
        static List<string> WithForm(Action<Redform> steps, Action<Form> answer = null)
        {
            // Construction, the steps and Close all run inside CloseAll, so the form lives on the
            // STA thread whose timer watches for modal windows.
            return ModalDialogs.CloseAll(() =>
            {
                // A new start: no list carried over from an earlier window of the test run.
                Redform.initiallist = null;
                using (var f = new Redform())
                {
                    f.Show();
                    steps(f);
                    f.Close();
                }
            }, answer);
        }

        static string Status(Redform f) => Field<ToolStripStatusLabel>(f, "stlab").Text;

        [Fact]
        public void Start_OpensAnEmptyDrawing()
        {
            Assert.Empty(WithForm(f =>
            {
                Assert.Contains("Pxml Viewer and Generator", f.Text);
                Assert.Equal(0, Field<ListBox>(f, "tecfiles").Items.Count);
                // Only the ten band axes: no bars, no roll symbol.
                Assert.Equal(10, Redform.WView.Children.Count);
                Assert.Empty(Redform.RollMask.Children);
                Assert.Equal("", Status(f));
                // The empty list asks its owner to draw item -1.
                using (var g = f.CreateGraphics())
                    Call(f, "tecfiles_DrawItem", Field<ListBox>(f, "tecfiles"), new DrawItemEventArgs(g, f.Font, new Rectangle(0, 0, 50, 13), -1, DrawItemState.Focus));
            }));
        }

        [Fact]
        public void Combine_WritesEachReadableTecToPxml()
        {
            // The value after #LFDNR is not a number, so this file cannot be read.
            File.WriteAllLines(Path.Combine(dir, "bad.tec"), new[] { "#LFDNR x" });
            var shown = WithForm(f =>
            {
                Call(f, "InitLBItems", new List<string> { MakeTec(6), Path.Combine(dir, "bad.tec") }, true);
                Call(f, "combine_Click", null, EventArgs.Empty);
            });
            // Assert.Single proves that exactly one modal window appeared, and that it named the
            // unreadable file.
            Assert.Contains("bad.tec", Assert.Single(shown));
            // Combine writes into a ToPxml subfolder of the input folder, while ConvertFolder
            // writes beside the inputs.
            Assert.True(File.Exists(Path.Combine(dir, "ToPxml", "c6.pxml")));
            Assert.False(File.Exists(Path.Combine(dir, "ToPxml", "bad.pxml")));
        }

        [Fact]
        public void ConvertFolder_ConvertsEachTecAndListsTheConvertedFiles()
        {
            MakeTec(1);
            MakeTec(2);
            Assert.Empty(WithForm(f =>
            {
                Call(f, "ConvertFolder", dir);
                Assert.True(File.Exists(Path.Combine(dir, "c1.pxml")));
                Assert.True(File.Exists(Path.Combine(dir, "c2.pxml")));
                // The items are CarpFile objects, and the check looks only at their file names,
                // which end in .pxml after conversion.
                var items = Field<ListBox>(f, "tecfiles").Items.Cast<LandaTro.CarpFile>().Select(c => Path.GetFileName(c.FilewPath())).ToList();
                Assert.Contains("c1.pxml", items);
                Assert.Contains("c2.pxml", items);
                // A second folder replaces the list.
                string other = Path.Combine(dir, "other");
                Directory.CreateDirectory(other);
                // The second folder gets one readable file, a copy of c1.tec under a new name.
                File.Copy(Path.Combine(dir, "c1.tec"), Path.Combine(other, "c9.tec"));
                Call(f, "ConvertFolder", other);
                Assert.Equal(2, Field<ListBox>(f, "tecfiles").Items.Count);
            }));
        }

        [Fact]
        public void ShowOne_ListsAndDrawsTheFile()
        {
            string tec = MakeTec(7);
            Assert.Empty(WithForm(f =>
            {
                Call(f, "ShowOne", tec);
                Assert.Equal(1, Field<ListBox>(f, "tecfiles").Items.Count);
                Assert.StartsWith("NR: 7", Status(f));
                // Eight bars, ten band axes, and the roll symbol with its texts.
                Assert.True(Redform.WView.Children.OfType<SvgLine>().Count() >= 18);
                // FindById takes an id and a postfix, and the roll symbol's ids carry the file's
                // NR, which is 7 here.
                Assert.Equal("7", ((SvgText)Redform.RollMask.FindById("POStxt", "7")).Text);
                Assert.StartsWith("1050/6000mm", ((SvgText)Redform.RollMask.FindById("Itxt", "7")).Text);
                Assert.NotNull(Redform.WView.FindById("lastbar", "7"));
            }));
        }

        [Fact]
        public void SelectingAFile_DrawsItAndListBarsShowsIt()
        {
            MakeTec(3);
            var shown = WithForm(f =>
            {
                Call(f, "InitLBItems", new List<string> { MakeTec(4), Path.Combine(dir, "c3.tec") }, true);
                // Setting SelectedIndex fires the selection handler, which draws the file and
                // updates the status, and index 1 is c3 because the status then reads NR: 3.
                Field<ListBox>(f, "tecfiles").SelectedIndex = 1;
                Assert.StartsWith("NR: 3", Status(f));
                f.ListBars.PerformClick();
            });
            // The ListBars window prefixes each row with its index, so the first row of c3 appears
            // after "0: ".
            Assert.Contains("0: 0 0 6000 12 3", Assert.Single(shown));
        }

        [Fact]
        public void OpenButtons_UseTheFolderDialog()
        {
            MakeTec(5);
            Action<Form> pickDir = d =>
            {
                ((openfolder)d).target.Text = dir;
                // Setting DialogResult on a modal form ends it, so the answer needs no Close.
                d.DialogResult = DialogResult.OK;
            };
            WithForm(f =>
            {
                // SimpleOpen only lists the single file in the folder, while Open also converts
                // it.
                Call(f, "SimpleOpen_Click", null, EventArgs.Empty);
                Assert.Equal(1, Field<ListBox>(f, "tecfiles").Items.Count);
                Assert.False(File.Exists(Path.Combine(dir, "c5.pxml")));
                Call(f, "Open_Click", null, EventArgs.Empty);
                Assert.True(File.Exists(Path.Combine(dir, "c5.pxml")));
            }, pickDir);
            // Cancelled, the dialog changes nothing.
            WithForm(f =>
            {
                // With no answer given, the default Close cancels the folder dialog.
                Call(f, "Open_Click", null, EventArgs.Empty);
                Assert.Equal(0, Field<ListBox>(f, "tecfiles").Items.Count);
            });
        }

        [Fact]
        public void MiddleDrag_PansAndDoubleClickResets()
        {
            Assert.Empty(WithForm(f =>
            {
                Point start = Field<Point>(f, "imgOffset");
                Call(f, "swgWn_MouseDown", null, new MouseEventArgs(MouseButtons.Middle, 1, 10, 10, 0));
                Call(f, "swgWn_MouseMove", null, new MouseEventArgs(MouseButtons.Middle, 0, 40, 30, 0));
                Call(f, "swgWn_MouseUp", null, new MouseEventArgs(MouseButtons.Middle, 0, 40, 30, 0));
                // Moving the middle button from (10,10) to (40,30) shifts the offset by (30,20).
                Assert.Equal(new Point(start.X + 30, start.Y + 20), Field<Point>(f, "imgOffset"));
                Call(f, "swgWn_DoubleClick", null, EventArgs.Empty);
                Assert.Equal(start, Field<Point>(f, "imgOffset"));
            }));
        }

        [Fact]
        public void SvgRenderRect_FlipsYAndFindsBlockIdsByPostfix()
        {
            ModalDialogs.CloseAll(() =>
            {
                // The PictureBox height of 100 sets the flip, so each y becomes 100 - y.
                var layer = new SvgRenderRect(new PictureBox { Width = 200, Height = 100 });
                var p = new PointF(5, 10);
                layer.Xform(ref p);
                // The point (5,10) maps to (5,90).
                Assert.Equal(new PointF(5, 90), p);
                SvgLine line = layer.Line(0, 0, 10, 20);
                // A start y of 0 becomes 100 and an end y of 20 becomes 80.
                Assert.Equal((100f, 80f), (line.StartY.Value, line.EndY.Value));

                var roll = typeof(Redform).Assembly.GetManifestResourceStream("WelroTix.Resources.roll1.xml");
                // The block comes from the embedded roll1.xml and is placed at (50,50) at half
                // scale, with its ids tagged by the postfix 12.
                layer.AddBlock(roll, 50, 50, 0.5f, "12");
                Assert.NotNull(layer.FindById("segment2", "12"));
                Assert.Null(layer.FindById("segment2", "13"));
                // An empty postfix finds nothing, so the bare id alone does not match.
                Assert.Null(layer.FindById("segment2", ""));
            });
        }
    }
}
