/*
 * Tests LandaTro's carpet code on small .tec files that MakeTec writes: reading, writing back,
 * converting to pxml, writing a pxml header, combining carpets with MultiCarpet, cutting
 * sub-carpets, and CarpFile, Compare and XL. The code under test reports problems in message
 * boxes, so calls run inside ModalDialogs.CloseAll, which returns the texts shown, and tests
 * assert on those texts as well as on results. Each test gets a fresh temporary folder and a test
 * registry root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MProgUtils;
using Xunit;

namespace LandaTro.Tests
{
    public class CarpetTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own folder, created in the
        /// constructor and deleted with its content in Dispose; the Red folder and report of
        /// MultiCarpet land in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "landatro-" + Guid.NewGuid().ToString("N"));

        public CarpetTests()
        {
            Directory.CreateDirectory(dir);
            // Registry settings the code reads and writes go under this test root.
            RegMgr.SetRegRoot(@"Software\LandaTroTests");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A .tec carpet: ten bars 5000 long, 150 apart, X offset 1000 in the frame.</summary>
        string MakeTec(int lfdnr, int offset = 1000, string name = null)
        {
            // name lets two files share one lfdnr, which the doubled-position test needs.
            string path = Path.Combine(dir, (name ?? "c" + lfdnr) + ".tec");
            var lines = new List<string> {
                "; carpet " + lfdnr, "; spiraldiam: 0.012", "; spirallen: 1.2",
                "#NR " + lfdnr, "#LFDNR " + lfdnr, "#OFFSET " + offset, "#RINGLEN 1.2", "#THICKNESS 25", "#PROJNR P-7",
                "#PROJBEZ Hall 3", "#DWGNR D1", "#AUTHOR Ann", "#COMPONENT Slab", "#APPNAME Cad", "#APPVER 1.0", "#APPGUID Cad 1.0",
                "; Bauherr:", "$10 Owner Ltd", "$12 Main Street 1", "$13 12345 Bad Ort",
                "; QuerMas Offset Len Ds Pos" };
            // Following the header "QuerMas Offset Len Ds Pos", ten bars sit at offsets 0, 150,
            // ..., 1350, each 5000 long with Ds 12 and Pos = lfdnr.
            for (int i = 0; i < 10; i++) lines.Add($"0 {i * 150} 5000 12 {lfdnr}");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>Each check must hold without showing a message.</summary>
        static void Same(params Func<bool>[] checks)
        {
            bool[] results = null;
            // A Compare that finds a difference shows a message, which fails the empty-array
            // check; results is filled inside the lambda.
            Assert.Equal(new string[0], ModalDialogs.CloseAll(() => results = checks.Select(c => c()).ToArray()));
            Assert.All(results, Assert.True);
        }

        static Carpet Read(string path)
        {
            var cp = new Carpet();
            bool ok = false;
            // Reading must succeed without any message.
            Assert.Empty(ModalDialogs.CloseAll(() => ok = cp.ReadXMLorTEC(path)));
            Assert.True(ok);
            return cp;
        }

        [Fact]
        public void ReadTec_ReadsBarsHeaderAddressesBandsAndWeight()
        {
            Carpet cp = Read(MakeTec(4));
            Assert.False(cp.Ispxml);
            Assert.Equal(10, cp.Bars.Count);
            Assert.Equal(("4", 4, 1000), (cp.Nr, cp.Lfdnr, cp.BandOffset_tec));
            Assert.Equal(("P-7", "Hall 3", 25.0), (cp.BtData.ProjNr, cp.BtData.ProjBez, cp.BtData.Thickness));
            Assert.Equal(("Owner Ltd", "12345", "Bad Ort"), (cp.alleAddr[0].Name1, cp.alleAddr[0].PLZ, cp.alleAddr[0].Ort.Trim()));
            // The width is the bar length 5000, and the length is the last offset, 9 x 150 = 1350.
            Assert.Equal((5000, 1350), (cp.Width_i, cp.Length_i));
            // The bars span frame X 1000..6000: axes 2075, 3625 and 5175, not the first one.
            Assert.Equal(3, cp.Bands.Count);
            Assert.True(cp.SkipFirstBand());
            Assert.All(cp.Bands, b => Assert.Equal((10, 0, 1350, 12), (b.BarCount, b.startY, b.endY, (int)b.SpiralDs)));
            // Lengths go in metres, so 5000 becomes 5: 10 bars x 5 x getfikgm(0.012).
            double barMass = 10 * 5 * cp.getfikgm(0.012);
            Assert.Equal(barMass, cp.BarMass, 6);
            Assert.Equal(cp.BarMass + cp.BandMass_pxml + cp.SpiralMass_pxml, cp.Weight, 6);
            // Three bands x 1.2 x getfikgm(0.012), using the file's spiral diameter 0.012 and
            // length 1.2.
            Assert.Equal(3 * 1.2 * cp.getfikgm(0.012), cp.SpiralMass_pxml, 6);
        }

        [Fact]
        public void WriteTec_IsReadBackTheSame()
        {
            Carpet cp = Read(MakeTec(5));
            string copy = Path.Combine(dir, "copy.tec");
            cp.WriteTec(copy, false);
            Carpet back = Read(copy);
            // Compare gets false because both carpets share one frame, unlike the tec/pxml check
            // below, which passes true.
            Same(() => back.BtData.Compare(cp.BtData, false), () => back.alleAddr[0].Compare(cp.alleAddr[0], false),
                () => cp.Bars.Zip(back.Bars, (a, b) => a.Compare(b, false, cp)).All(x => x));
            Assert.Equal(cp.Weight, back.Weight, 6);
        }

        [Fact]
        public void ConvertOne_WritesAPxmlThatReadsBackAsTheSameCarpet()
        {
            string tec = MakeTec(6);
            // ConvertOne writes the pxml beside the .tec and appends both paths to the static
            // TecConverter.files, which earlier tests may have filled, so only the last two
            // entries are checked.
            Assert.Empty(ModalDialogs.CloseAll(() => TecConverter.ConvertOne(tec)));
            string pxml = Path.ChangeExtension(tec, "pxml");
            Assert.Equal(new[] { tec, pxml }, TecConverter.files.Skip(TecConverter.files.Count - 2));

            Carpet t = Read(tec), p = Read(pxml);
            Assert.True(p.Ispxml);
            Assert.Equal(t.Bars.Count, p.Bars.Count);
            Assert.Equal(t.Bands.Count, p.Bands.Count);
            // The pxml frame is the mirror image, so its bands run the other way.
            Same(() => t.BtData.Compare(p.BtData, true), () => t.alleAddr[0].Compare(p.alleAddr[0], true),
                () => t.Bars.Zip(p.Bars, (a, b) => a.Compare(b, true, t)).All(x => x),
                () => t.Bands.Zip(Enumerable.Reverse(p.Bands), (a, b) => a.Compare(b)).All(x => x));
            Assert.Equal((t.Width_i, t.Length_i, t.BandOffset_tec, t.BandOffset_pxml), (p.Width_i, p.Length_i, p.BandOffset_tec, p.BandOffset_pxml));
            Assert.Equal(t.Weight, p.Weight, 6);
            // Drawn, both show each bar at the same place.
            Assert.Equal(t.ConvX(t.Bars[0].QuerMas + t.GetXBaseValue()), p.ConvX(p.Bars[0].QuerMas + p.Bars[0].Len + p.GetXBaseValue()), 3);
        }

        [Fact]
        public void DateiSchreibe_WritesTheOrderHeaderWithTheAddresses()
        {
            Carpet cp = Read(MakeTec(7));
            string path = Path.Combine(dir, "head.pxml");
            Assert.True(MelmeRen.DateiSchreibe(path, cp));
            var doc = new XmlDocument();
            doc.Load(path);
            var ns = new XmlNamespaceManager(doc.NameTable);
            // The PXML elements are in this namespace, so XPath finds them only through a prefix
            // bound to it.
            ns.AddNamespace("p", "http://progress-m.com/ProgressXML/Version1");
            Assert.Equal("Hall 3", doc.SelectSingleNode("/p:PXML_Document/p:Order/p:GenericOrderInfo01", ns).InnerText);
            Assert.Equal("Owner Ltd", doc.SelectSingleNode("/p:PXML_Document/p:Order/p:GenericOrderInfo02", ns).InnerText);
            // The place keeps a trailing space here, which the ReadTec test trims.
            Assert.Equal("Bad Ort ", doc.SelectSingleNode("/p:PXML_Document/p:Order/p:GenericOrderInfo05", ns).InnerText);
            Assert.NotNull(doc.SelectSingleNode("/p:PXML_Document/p:Order/p:GenericOrderInfo17", ns));
            Assert.NotNull(doc.SelectSingleNode("/p:PXML_Document/p:Order/p:Product/p:ElementNo", ns));
        }

        [Fact]
        public void ReadXMLorTEC_ReportsAFileItCannotRead()
        {
            string bad = Path.Combine(dir, "bad.pxml");
            // A pxml root without content can't be read as a carpet.
            File.WriteAllText(bad, "<PXML_Document/>");
            bool ok = true;
            var shown = ModalDialogs.CloseAll(() => ok = new Carpet().ReadXMLorTEC(bad));
            Assert.False(ok);
            Assert.Contains("bad.pxml", Assert.Single(shown));
        }

        [Fact]
        public void ProzessFiles_CombinesCarpetsIntoARedFileAndReport()
        {
            Assert.True(MultiCarpet.Init(new List<string> { MakeTec(1), MakeTec(2) }));
            bool ok = false;
            var shown = ModalDialogs.CloseAll(() => ok = MultiCarpet.ProzessFiles());
            Assert.Empty(shown);
            Assert.True(ok);
            // The combination goes to a Red folder beside the inputs, named by the joined lfdnrs,
            // 1_2.
            string red = Assert.Single(Directory.GetFiles(Path.Combine(dir, "Red")));
            Assert.Equal("1_2.tec", Path.GetFileName(red));
            Carpet comb = Read(red);
            Assert.Equal(20, comb.Bars.Count);
            // The second carpet follows the first after a gap of 300, so the 20 bars span 3000.
            Assert.Equal(1350 + 300 + 1350, comb.Length_i);
            string report = File.ReadAllText(Path.Combine(dir, "Combination_report.txt"));
            Assert.Contains("is possible", report);
            // Each input's red path points at the combined file; RedFilewPath joins with
            // backslashes, as CarpFile_NamesAndRedPaths shows, hence the Replace.
            Assert.All(MultiCarpet.GetCarpetFiles(), f => Assert.Equal(red, f.RedFilewPath().Replace('\\', '/')));
        }

        [Fact]
        public void ProzessFiles_MovesAMovableInnerCarpetNoFurtherThanItsBarsAllow()
        {
            // The inner carpet (3800 wide at X 200) has 1000 free on the right of the outer's 5000,
            // 200 on the left: centring would move it 400, its bars allow 200.
            string inner = MakeTec(2, 200);
            // Only the bar lines contain " 5000 ", so every bar of the inner carpet becomes 3800
            // long.
            File.WriteAllText(inner, File.ReadAllText(inner).Replace(" 5000 ", " 3800 "));
            MultiCarpet.Init(new List<string> { MakeTec(1, 0), inner });
            // BandIsMoveable is static, so finally sets it back to false for the tests that
            // follow.
            MultiCarpet.SetBandIsMoveable(true);
            try { Assert.Empty(ModalDialogs.CloseAll(() => MultiCarpet.ProzessFiles())); }
            finally { MultiCarpet.SetBandIsMoveable(false); }
            Carpet comb = Read(Directory.GetFiles(Path.Combine(dir, "Red")).Single());
            // Length 3800 picks out the inner carpet's bars in the combined file.
            Assert.All(comb.Bars.Where(b => b.Len == 3800), b => Assert.Equal(200, b.QuerMas));
        }

        [Fact]
        public void ProzessFiles_RefusesOneFileAndDoubledPositions()
        {
            MultiCarpet.Init(new List<string> { MakeTec(1) });
            bool ok = true;
            var shown = ModalDialogs.CloseAll(() => ok = MultiCarpet.ProzessFiles());
            Assert.False(ok);
            // A single file is refused with one message containing "mindestens 2".
            Assert.Contains("mindestens 2", Assert.Single(shown));

            // Two files with the same lfdnr 3 under different names clash, and the first message
            // names the doubling.
            MultiCarpet.Init(new List<string> { MakeTec(3, name: "a"), MakeTec(3, name: "b") });
            shown = ModalDialogs.CloseAll(() => ok = MultiCarpet.ProzessFiles());
            Assert.False(ok);
            Assert.Contains("doppelt", shown[0]);

            // A file that cannot be read stops the run: nothing is combined without it.
            string bad = Path.Combine(dir, "bad.tec");
            // A non-numeric LFDNR makes the file unreadable.
            File.WriteAllLines(bad, new[] { "#LFDNR x" });
            MultiCarpet.Init(new List<string> { MakeTec(4), MakeTec(5), bad });
            shown = ModalDialogs.CloseAll(() => ok = MultiCarpet.ProzessFiles());
            Assert.False(ok);
            Assert.Contains("bad.tec", Assert.Single(shown));
            // No Red folder exists, so nothing was written for the two good files.
            Assert.False(Directory.Exists(Path.Combine(dir, "Red")));
            // Init fails on a path that doesn't exist.
            Assert.False(MultiCarpet.Init(new List<string> { Path.Combine(dir, "missing.tec") }));
        }

        [Fact]
        public void SubCarpet_CutsItsRangeOfBars()
        {
            Carpet cp = Read(MakeTec(8));
            var sub = new SubCarpet(cp, "8a");
            // Indices 2 to 6 take bars 2, 3, 4 and 5 at offsets 300..750, giving length 450 and
            // the full width 5000.
            sub.SetBarIndexes(2, 6);
            sub.GetDims(out int wi, out int le, out int kg);
            Assert.Equal((5000, 450, 0), (wi, le, kg));
            Carpet part = sub.GetCarpet();
            Assert.Equal(4, part.Bars.Count);
            // The cut part's offsets start again at 0.
            Assert.Equal(0, part.Bars[0].Offset);
            // The part's weight is its mass sum cut to an integer.
            Assert.Equal((int)(part.BarMass + part.BandMass_pxml + part.SpiralMass_pxml), part.Weight);
            // Unlike GetCarpet, the extent keeps the parent's frame: Y 300..750 are the offsets of
            // bars 2 and 5.
            var ext = sub.GetExtent(cp.GetXBaseValue(), 1, 1);
            // .tec is drawn mirrored: frame X 1000..6000 shows as 14000..9000.
            Assert.Equal((9000f, 300f), (ext.MinPt().X, ext.MinPt().Y));
            Assert.Equal((14000f, 750f), (ext.MaxPt().X, ext.MaxPt().Y));
        }

        [Fact]
        public void CarpFile_NamesAndRedPaths()
        {
            var cf = new CarpFile(Path.Combine(dir, "a.tec"));
            cf.SetPrefix("** ");
            cf.SetSuffix(" (RED)");
            Assert.Equal("** a.tec (RED)", cf.ToString());
            // Until SetRedPath the red path is the file's own path, while GetRedFilewPath builds
            // dir\Red\name with backslashes.
            Assert.Equal(cf.FilewPath(), cf.RedFilewPath());
            cf.SetRedPath("x.tec");
            Assert.Equal("x.tec", cf.RedFilewPath());
            Assert.Equal(dir + "\\Red\\a.tec", cf.GetRedFilewPath());
        }

        [Fact]
        public void Compare_ShowsTheFirstDifferenceAndReturnsFalse()
        {
            var a = new Stab3d { Offset = 1, Len = 5 };
            var b = new Stab3d { Offset = 1, Len = 6 };
            bool same = true;
            // Bars that differ only in Len give false and one message naming Len.
            var shown = ModalDialogs.CloseAll(() => same = a.Compare(b, false, new Carpet()));
            Assert.False(same);
            Assert.Contains("Bar Len difference", Assert.Single(shown));

            var band = new BandData { startY = 3 };
            shown = ModalDialogs.CloseAll(() => same = band.Compare(new BandData { startY = 4 }));
            Assert.False(same);
            // The message gives this band's value, then the other's.
            Assert.Contains("startY difference 3 4", Assert.Single(shown));
        }

        [Fact]
        public void XL_TranslatesByTheStoredLanguage()
        {
            // A fresh root holds no LangIndex yet, and the value written below stays away from the
            // other tests.
            RegMgr.SetRegRoot(@"Software\LandaTroTests\" + Guid.NewGuid().ToString("N"));
            // With no language stored the German text comes back unchanged, index 1 gives English,
            // and a text missing from the table comes back as it is.
            Assert.Equal("Datei nicht gefunden.", XL.T("Datei nicht gefunden."));
            RegMgr.WriteInt("LangIndex", 1);
            Assert.Equal("File not found.", XL.T("Datei nicht gefunden."));
            Assert.Equal("not in the table", XL.T("not in the table"));
        }
    }
}
