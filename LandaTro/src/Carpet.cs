using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MProgUtils;
using XMLExt;

namespace LandaTro
{
    /// <summary>
    /// A rebar carpet: bars (Stab3d) across the carpet, the bands that hold them, its parts and
    /// its order data. The bands lie on ten axes 525 + i * 1550 mm of a 15000 mm wide frame; .tec
    /// measures X from one side of that frame and .pxml from the other, so X in one format is the
    /// mirror image of X in the other.
    /// </summary>
    public class Carpet
    {
        const int FrameWidth = 15000;
        const int FirstAxis = 525;
        const int AxisStep = 1550;
        const int AxisCount = 10;
        // Steel band of 20 x 1 mm: 20e-6 m2 * 7850 kg/m3.
        const double BandKgPerM = 0.157;
        static readonly string[] AddressNames = { "Bauherr", "Planer", "Baufirma", "Lieferant" };

        public List<Stab3d> Bars = new List<Stab3d>();
        public List<BandData> Bands = new List<BandData>();
        public List<SubCarpet> SubCarps = new List<SubCarpet>();
        public BauteilData BtData = new BauteilData();
        public CAddress[] alleAddr = { new CAddress(), new CAddress(), new CAddress(), new CAddress() };
        public string Nr = "";
        public int Lfdnr;
        public int MelmerenType;
        public int AnzBand = AxisCount;
        public string RingLen = "";
        public double TecComment_spiraldiam;
        public double TecComment_spirallen;
        public bool Ispxml;
        public string OrigPath = "";
        public int indexToList = -1;
        public int Width_i;
        public int Length_i;
        public double Weight;
        public double BarMass;
        public int BandOffset_tec;
        public int BandOffset_pxml;
        public double SpiralMass_pxml;
        public double BandSumlen_pxml;
        public double BandMass_pxml;

        public Carpet()
        {
        }

        /// <summary>
        /// A copy with the bars, bands and X placement of first and the number, order data and
        /// addresses of second, written to path.
        /// </summary>
        public Carpet(Carpet first, Carpet second, string path)
        {
            Bars = first.Bars.Select(b => new Stab3d(b)).ToList();
            Bands = first.Bands.Select(b => { BandData c = b.NewCopy(); c.Offset = b.Offset; c.Name = b.Name; return c; }).ToList();
            Ispxml = first.Ispxml;
            BandOffset_tec = first.BandOffset_tec;
            BandOffset_pxml = first.BandOffset_pxml;
            TecComment_spiraldiam = first.TecComment_spiraldiam;
            TecComment_spirallen = first.TecComment_spirallen;
            RingLen = first.RingLen;
            AnzBand = first.AnzBand;
            MelmerenType = first.MelmerenType;
            Nr = second.Nr;
            Lfdnr = second.Lfdnr;
            BtData = second.BtData;
            alleAddr = second.alleAddr;
            OrigPath = path;
            Recalc_Wi_Le();
            Weight = first.Weight;
        }

        // ==================================================================== files
        /// <summary>
        /// Reads a .pxml or (any other extension) a .tec file and builds its bands, sizes and
        /// weight; false, after a message, when the file cannot be read.
        /// </summary>
        public bool ReadXMLorTEC(string path)
        {
            try
            {
                if (Path.GetExtension(path).Equals(".pxml", StringComparison.OrdinalIgnoreCase))
                    ReadPxml(path);
                else
                {
                    ReadTec(path);
                    BuildTecBands();
                }
                CalcOtherBandOffset();
                RecalcBands(false);
                Weight = BarMass + BandMass_pxml + SpiralMass_pxml;
                return true;
            }
            catch (Exception e)
            {
                return MsgBox.ShowFErr("Cannot read {0}:\n{1}", path, e.Message);
            }
        }

        void Reset(string path, bool pxml)
        {
            Bars = new List<Stab3d>();
            Bands = new List<BandData>();
            SubCarps = new List<SubCarpet>();
            BtData = new BauteilData { Proj = "", ProjNr = "", ProjBez = "", DwgNr_pxml = "", Component_pxml = "", DwgAuthor_pxml = "", AppName = "", AppVer = "", AppGuid = "" };
            alleAddr = new[] { new CAddress(), new CAddress(), new CAddress(), new CAddress() };
            Nr = RingLen = "";
            Lfdnr = MelmerenType = BandOffset_tec = BandOffset_pxml = 0;
            AnzBand = AxisCount;
            TecComment_spiraldiam = TecComment_spirallen = 0;
            Weight = BandSumlen_pxml = BandMass_pxml = SpiralMass_pxml = 0;
            OrigPath = path;
            Ispxml = pxml;
        }

        /// <summary>
        /// Reads the text format: "; spiraldiam: d" and "; spirallen: l" comments, "#KEY value"
        /// header lines, "$n value" address lines and one line per bar.
        /// </summary>
        public bool ReadTec(string path)
        {
            Reset(path, false);
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith(";"))
                {
                    string[] kv = line.Substring(1).Split(new[] { ':' }, 2);
                    if (kv.Length < 2) continue;
                    if (kv[0].Trim() == "spiraldiam") TecComment_spiraldiam = kv[1].Trim().TParsedbl(0);
                    if (kv[0].Trim() == "spirallen") TecComment_spirallen = kv[1].Trim().TParsedbl(0);
                }
                else if (line.StartsWith("$"))
                {
                    int n = int.Parse(Word(line, out string val).Substring(1));
                    CAddress addr = alleAddr[n / 10 - 1];
                    // The field order of CAddress.WriteTec.
                    switch (n % 10)
                    {
                        case 0: addr.Name1 = val; break;
                        case 1: addr.Name2 = val; break;
                        case 2: addr.Strasse = val; break;
                        case 3: addr.SetPlzAndOrt(val); break;
                        case 4: addr.Land = val; break;
                        case 5: addr.Tel = val; break;
                        case 6: addr.Fax = val; break;
                        case 7: addr.Mail = val; break;
                    }
                }
                else if (line.StartsWith("#"))
                    SetHeader(Word(line, out string val), val);
                else if (line.Length > 0)
                {
                    Stab3d bar = new Stab3d();
                    if (bar.ReadTec(line)) Bars.Add(bar);
                }
            }
            Recalc_Wi_Le();
            return true;
        }

        static string Word(string line, out string rest)
        {
            int sp = line.IndexOf(' ');
            rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            return sp < 0 ? line : line.Substring(0, sp);
        }

        void SetHeader(string key, string val)
        {
            switch (key)
            {
                case "#NR": Nr = val; break;
                case "#LFDNR": Lfdnr = int.Parse(val); break;
                case "#TYPE": MelmerenType = int.Parse(val); break;
                case "#BANDS": AnzBand = int.Parse(val); break;
                case "#RINGLEN": RingLen = val; break;
                case "#OFFSET": BandOffset_tec = int.Parse(val); break;
                case "#THICKNESS": BtData.Thickness = val.TParsedbl(0); break;
                case "#HKOTE": BtData.HkoteOK = val.TParsedbl(0); break;
                case "#PROJ": BtData.Proj = val; break;
                case "#PROJNR": BtData.ProjNr = val; break;
                case "#PROJBEZ": BtData.ProjBez = val; break;
                case "#DWGNR": BtData.DwgNr_pxml = val; break;
                case "#COMPONENT": BtData.Component_pxml = val; break;
                case "#AUTHOR": BtData.DwgAuthor_pxml = val; break;
                case "#APPNAME": BtData.AppName = val; break;
                case "#APPVER": BtData.AppVer = val; break;
                case "#APPGUID": BtData.AppGuid = val; break;
            }
        }

        /// <summary>
        /// Writes the text format that ReadTec reads; append adds to an existing file.
        /// </summary>
        public void WriteTec(string path, bool append)
        {
            CultureInfo ic = CultureInfo.InvariantCulture;
            using (StreamWriter sw = new StreamWriter(path, append, Encoding.UTF8))
            {
                sw.WriteLine("; carpet {0}", Nr);
                sw.WriteLine(string.Format(ic, "; spiraldiam: {0}", TecComment_spiraldiam));
                sw.WriteLine(string.Format(ic, "; spirallen: {0}", TecComment_spirallen));
                sw.WriteLine("#NR {0}", Nr);
                sw.WriteLine("#LFDNR {0}", Lfdnr);
                sw.WriteLine("#TYPE {0}", MelmerenType);
                sw.WriteLine("#BANDS {0}", AnzBand);
                sw.WriteLine("#RINGLEN {0}", RingLen);
                sw.WriteLine("#OFFSET {0}", BandOffset_tec);
                sw.WriteLine(string.Format(ic, "#THICKNESS {0}", BtData.Thickness));
                sw.WriteLine(string.Format(ic, "#HKOTE {0}", BtData.HkoteOK));
                sw.WriteLine("#PROJ {0}", BtData.Proj);
                sw.WriteLine("#PROJNR {0}", BtData.ProjNr);
                sw.WriteLine("#PROJBEZ {0}", BtData.ProjBez);
                sw.WriteLine("#DWGNR {0}", BtData.DwgNr_pxml);
                sw.WriteLine("#COMPONENT {0}", BtData.Component_pxml);
                sw.WriteLine("#AUTHOR {0}", BtData.DwgAuthor_pxml);
                sw.WriteLine("#APPNAME {0}", BtData.AppName);
                sw.WriteLine("#APPVER {0}", BtData.AppVer);
                sw.WriteLine("#APPGUID {0}", BtData.AppGuid);
                for (int i = 0; i < alleAddr.Length; i++)
                    alleAddr[i].WriteTec(sw, AddressNames[i], (i + 1) * 10);
                sw.WriteLine("; QuerMas Offset Len Ds Pos");
                foreach (Stab3d b in Bars)
                    sw.WriteLine("{0} {1} {2} {3} {4}", b.QuerMas, b.Offset, b.Len, b.Ds, b.Pos);
            }
        }

        /// <summary>
        /// Writes the order header (MelmeRen.DateiSchreibe) filled with the carpet's data, its
        /// X offset, bars and bands.
        /// </summary>
        public bool WritePXML(string path)
        {
            Util.EnsureFolder(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (!MelmeRen.DateiSchreibe(path, this)) return false;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode order = doc.DocumentElement.FindNodeB("Order", 0, true);
            order.FindNodeB("OrderNo", 0, true).InnerText = BtData.ProjNr ?? "";
            order.FindNodeB("Component", 0, true).InnerText = BtData.Component_pxml ?? "";
            order.FindNodeB("DrawingAuthor", 0, true).InnerText = BtData.DwgAuthor_pxml ?? "";
            order.FindNodeB("DrawingNo", 0, true).InnerText = BtData.DwgNr_pxml ?? "";
            if (!string.IsNullOrEmpty(BtData.AppName)) order.FindNodeB("ApplicationName", 0, true).InnerText = BtData.AppName;
            if (!string.IsNullOrEmpty(BtData.AppVer)) order.FindNodeB("ApplicationVersion", 0, true).InnerText = BtData.AppVer;
            if (!string.IsNullOrEmpty(BtData.AppGuid)) order.FindNodeB("ApplicationGUID", 0, true).InnerText = BtData.AppGuid;
            XmlNode product = order.FindNodeB("Product", 0, true);
            product.FindNodeB("ElementNo", 0, true).InnerText = Lfdnr.ToString();
            product.FindNodeB("TotalThickness", 0, true).InnerText = BtData.Thickness.ToString(CultureInfo.InvariantCulture);
            product.AddNode("X", BandOffset_pxml.ToString());
            foreach (Stab3d b in Bars) b.WriteXml(product, this);
            for (int i = 0; i < Bands.Count; i++) Bands[i].WriteXml(product, i, this);
            doc.Save(path);
            return true;
        }

        void ReadPxml(string path)
        {
            Reset(path, true);
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode order = doc.DocumentElement.FindNodeB("Order", 0, true);
            XmlNode product = order.FindNodeB("Product", 0, true);
            BtData.ProjNr = order.InnerTxt("OrderNo");
            BtData.Component_pxml = order.InnerTxt("Component");
            BtData.DwgAuthor_pxml = order.InnerTxt("DrawingAuthor");
            BtData.DwgNr_pxml = order.InnerTxt("DrawingNo");
            BtData.ProjBez = order.InnerTxt("GenericOrderInfo01");
            BtData.AppName = order.InnerTxt("ApplicationName");
            BtData.AppVer = order.InnerTxt("ApplicationVersion");
            BtData.AppGuid = order.InnerTxt("ApplicationGUID");
            BtData.Thickness = product.InnerTxt("TotalThickness").TParsedbl(0);
            for (int i = 0; i < alleAddr.Length; i++)
            {
                CAddress addr = null;
                for (int j = 0; j < 4; j++)
                    alleAddr[i].SetIndexedValue(order.InnerTxt(GetGenInfoLabel(i, j, ref addr)), j);
                addr.PLZAndOrt = (addr.PLZ + " " + addr.Ort).Trim();
            }
            Lfdnr = int.Parse(product.InnerTxt("ElementNo", "0"));
            Nr = Lfdnr.ToString();
            BandOffset_pxml = int.Parse(product.InnerTxt("X", "0"));
            foreach (XmlNode child in product.ChildNodes)
            {
                if (child.LocalName == "Bar")
                {
                    Stab3d bar = new Stab3d();
                    bar.ReadXml(child);
                    Bars.Add(bar);
                }
                else if (child.LocalName == "Outline")
                {
                    BandData band = new BandData();
                    band.ReadXml(child);
                    Bands.Add(band);
                    RingLen = child.InnerTxt("GenericInfo02");
                    TecComment_spiraldiam = band.SpiralDs / 1000.0;
                }
            }
            TecComment_spirallen = RingLen.TParsedbl(0);
            Recalc_Wi_Le();
        }

        /// <summary>
        /// The PXML element that holds field j (Name1, Strasse, PLZ, Ort) of address i, and that
        /// address: GenericOrderInfo02 to GenericOrderInfo17.
        /// </summary>
        public string GetGenInfoLabel(int i, int j, ref CAddress add)
        {
            add = alleAddr[i];
            return string.Format("GenericOrderInfo{0:00}", 2 + i * 4 + j);
        }

        // ==================================================================== bands and X
        public int GetTecXBaseValue(int offset)
        {
            return offset;
        }

        public int GetPxmlXBaseValue(int offset)
        {
            return offset;
        }

        /// <summary>
        /// Where X = 0 of the bars lies in the frame of the carpet's own format.
        /// </summary>
        public int GetXBaseValue()
        {
            return Ispxml ? GetPxmlXBaseValue(BandOffset_pxml) : GetTecXBaseValue(BandOffset_tec);
        }

        /// <summary>
        /// Frame X as drawn: .pxml as it is, .tec mirrored, so that both show the same side up.
        /// </summary>
        public float ConvX(float x)
        {
            return Ispxml ? x : FrameWidth - x;
        }

        int MaxBarEnd()
        {
            return Bars.Count == 0 ? 0 : Bars.Max(b => b.QuerMas + b.Len);
        }

        /// <summary>
        /// The offset of the other format: its frame is mirrored and its X = 0 is the carpet's
        /// other edge.
        /// </summary>
        public void CalcOtherBandOffset()
        {
            if (Ispxml)
                BandOffset_tec = FrameWidth - BandOffset_pxml - MaxBarEnd();
            else
                BandOffset_pxml = FrameWidth - BandOffset_tec - MaxBarEnd();
        }

        /// <summary>The bar's QuerMas in the other format (its own inverse).</summary>
        public int GetOtherQuerMas(Stab3d bar)
        {
            return FrameWidth - bar.QuerMas - bar.Len - BandOffset_tec - BandOffset_pxml;
        }

        /// <summary>The band's X in the other format.</summary>
        public int GetOtherOffset(BandData band)
        {
            return FrameWidth - band.Offset - BandOffset_tec - BandOffset_pxml;
        }

        public void BuildTecBands()
        {
            Bands.Clear();
            RecalcBands(false);
        }

        /// <summary>
        /// Recounts the bands from the bars: one band on each axis that bars cross, keeping the
        /// data of a band already on that axis; with keepempty, bands that no bar crosses stay.
        /// Then the band and spiral masses.
        /// </summary>
        public void RecalcBands(bool keepempty)
        {
            List<BandData> old = Bands;
            Bands = new List<BandData>();
            int xbase = GetXBaseValue();
            for (int i = 0; i < AxisCount; i++)
            {
                int axis = FirstAxis + i * AxisStep;
                BandData band = old.FirstOrDefault(b => b.Offset + xbase == axis);
                bool known = band != null;
                if (!known)
                    band = new BandData { Offset = axis - xbase, Name = "Band " + i, SpiralDs = (short)Math.Round(TecComment_spiraldiam * 1000) };
                List<Stab3d> crossing = Bars.Where(b => Crosses(b, axis, xbase)).ToList();
                band.BarCount = crossing.Count;
                band.AreaBars = crossing.Sum(b => b.BarSectArea());
                band.startY = crossing.Count == 0 ? 0 : crossing.First().Offset;
                band.endY = crossing.Count == 0 ? 0 : crossing.Last().Offset;
                band.miny = crossing.Count == 0 ? 0 : crossing.Min(b => b.Offset);
                band.maxy = crossing.Count == 0 ? 0 : crossing.Max(b => b.Offset);
                if (band.BarCount > 0 || keepempty && known) Bands.Add(band);
            }
            BandSumlen_pxml = Bands.Sum(b => b.Len()) / 1000.0;
            BandMass_pxml = BandSumlen_pxml * BandKgPerM;
            SpiralMass_pxml = Bands.Sum(b => b.SpiralWeight(this));
        }

        /// <summary>True when no bar reaches the first band axis.</summary>
        public bool SkipFirstBand()
        {
            int xbase = GetXBaseValue();
            return !Bars.Any(b => Crosses(b, FirstAxis, xbase));
        }

        /// <summary>True when the bar, placed at xbase in the frame, reaches across the axis.</summary>
        static bool Crosses(Stab3d bar, int axis, int xbase)
        {
            return xbase + bar.QuerMas <= axis && axis <= xbase + bar.QuerMas + bar.Len;
        }

        /// <summary>kg per metre of a steel bar of that diameter in metres.</summary>
        public double getfikgm(double diameter)
        {
            return Math.PI * diameter * diameter / 4 * 7850;
        }

        /// <summary>
        /// Width across (QuerMas to QuerMas + Len), length along (Offset) and the bar mass.
        /// </summary>
        public void Recalc_Wi_Le()
        {
            if (Bars.Count == 0)
            {
                Width_i = Length_i = 0;
                BarMass = 0;
                return;
            }
            Width_i = MaxBarEnd() - Bars.Min(b => b.QuerMas);
            Length_i = Bars.Max(b => b.Offset) - Bars.Min(b => b.Offset);
            BarMass = Bars.Sum(b => b.Stck * b.Len / 1000.0 * getfikgm(b.Ds / 1000.0));
        }

        // ==================================================================== combining
        public int LageIndex()
        {
            return MelmerenType;
        }

        public int PosInt()
        {
            return Lfdnr;
        }

        public string PosTxt()
        {
            return Nr == "" ? Lfdnr.ToString() : Nr;
        }

        /// <summary>The positions of the parts, or of the carpet itself.</summary>
        public string CombiPosTxt()
        {
            return SubCarps.Count == 0 ? PosTxt() : string.Join("+", SubCarps.Select(s => s.PosTxt()));
        }

        /// <summary>
        /// The longest bar of the first row (smallest Offset); firstQuer is its QuerMas.
        /// </summary>
        public int FirstRowMaxLen(out int firstQuer)
        {
            firstQuer = 0;
            if (Bars.Count == 0) return 0;
            int first = Bars.Min(b => b.Offset);
            Stab3d longest = Bars.Where(b => b.Offset == first).OrderByDescending(b => b.Len).First();
            firstQuer = longest.QuerMas;
            return longest.Len;
        }

        /// <summary>
        /// The frame X range of the first row, where an inner carpet is appended: QuerMas is its
        /// start and Len its width.
        /// </summary>
        public Stab3d AppendingRange()
        {
            int first = Bars.Min(b => b.Offset);
            List<Stab3d> row = Bars.Where(b => b.Offset == first).ToList();
            int start = row.Min(b => b.QuerMas);
            return new Stab3d { QuerMas = GetXBaseValue() + start, Len = row.Max(b => b.QuerMas + b.Len) - start, Offset = first };
        }

        /// <summary>How far the bars can move left and stay in the frame.</summary>
        public int MaxBarShiftFromCenter()
        {
            return Bars.Count == 0 ? 0 : Math.Max(0, GetXBaseValue() + Bars.Min(b => b.QuerMas));
        }

        /// <summary>Each part ends where the next begins, the last one at the end of the bars.</summary>
        public void SetLastIndexes()
        {
            List<SubCarpet> sorted = SubCarps.OrderBy(s => s.firstBar).ToList();
            for (int i = 0; i < sorted.Count; i++)
                sorted[i].lastBar = i + 1 < sorted.Count ? sorted[i + 1].firstBar : Bars.Count;
        }

        /// <summary>
        /// The path of the combined file in the Red folder beside OrigPath; ensure creates the
        /// folder.
        /// </summary>
        public string GetRedFilewPath(string nameab, bool ensure)
        {
            string dir = Path.GetDirectoryName(OrigPath) + "\\Red";
            if (ensure) Util.EnsureFolder(dir);
            return dir + "\\" + PosTxt() + nameab + (Ispxml ? ".pxml" : ".tec");
        }

        /// <summary>Writes the carpet in its format into the Red folder and returns the path.</summary>
        public string WriteAsRed(string nameab)
        {
            string path = GetRedFilewPath(nameab, true);
            if (Ispxml) WritePXML(path); else WriteTec(path, false);
            return path;
        }

        // ==================================================================== info
        /// <summary>Shows the carpet's bars and bands.</summary>
        public void ShowInfoDlg(string title)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("NR {0}  {1}  width {2}  length {3}  weight {4:0.00} kg\r\n", PosTxt(), Ispxml ? "pxml" : "tec", Width_i, Length_i, Weight);
            sb.AppendLine("Bars: QuerMas Offset Len Ds Pos");
            for (int i = 0; i < Bars.Count; i++)
                sb.AppendFormat("{0}: {1} {2} {3} {4} {5}\r\n", i, Bars[i].QuerMas, Bars[i].Offset, Bars[i].Len, Bars[i].Ds, Bars[i].Pos);
            sb.AppendLine("Bands: X startY endY bars ds");
            for (int i = 0; i < Bands.Count; i++)
                sb.AppendFormat("{0}: {1} {2} {3} {4} {5}\r\n", i, Bands[i].Offset, Bands[i].startY, Bands[i].endY, Bands[i].BarCount, Bands[i].SpiralDs);
            using (Form dlg = new Form { Text = title, Width = 500, Height = 600, StartPosition = FormStartPosition.CenterParent })
            {
                dlg.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = sb.ToString() });
                dlg.ShowDialog();
            }
        }
    }
}
