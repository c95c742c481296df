/*
 * Loads carpet files (.tec or .pxml) into a list box and draws the selected one as an SVG picture
 * of bars, band lines and roll symbols. Redform_Load builds the shared SVG document and its layers
 * through InitSvg, then fills the list from initiallist or from the command line. Selecting an
 * item reads it into ActiveCarpet, and RenderCarpet clears the WView, TextMask and RollMask layers
 * and refills them in pixel units. Redraw then rasterizes svgDoc into MemBitmap, which the Paint
 * handler copies to the picture box at imgOffset. Middle-button drags move imgOffset, while
 * resizes, splitter moves and double-clicks refit the picture through ResetImage; the static
 * document and layers must exist before any render or redraw.
 */
using GEOM;
using LandaTro;
using MProgUtils;
using PxmlGen;
using PxmlGen.Properties;
using SVGCREA;
using Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WelroTix {
    public partial class Redform : Form {
        /// <summary>
        /// File list shown at load time when it is non-null and non-empty; ConvertFolder also
        /// stores its converted output files here.
        /// </summary>
        public static List<string> initiallist=null;
        /// <summary>
        /// Layer for bars and band lines; it is added to svgDoc after the frame holder, so TextMask
        /// and RollMask, added later, paint on top of it.
        /// </summary>
        public static SvgRenderRect WView=null;
        public static SvgRenderRect TextMask=null;
        public static SvgRenderRect RollMask=null;
        /// <summary>
        /// Last rasterized picture of svgDoc; Redraw disposes it before replacing it and leaves it
        /// null after a failed draw, so the Paint handler then draws nothing.
        /// </summary>
        Image MemBitmap;
        string versionstring = "2.2    2026.06.25";
        /// <summary>
        /// Label switches used by RenderCarpet: band numbers and band X positions under the band
        /// lines, start and end X values at marked bars, and an optional green offset line.
        /// </summary>
        bool renderBandNr = false;
        bool renderBandX = true;
        bool renderXvals=true;
        bool renderOffset = false;
        Point mouseDown_Loc; //bal felsõ pixel kezdõ koordinátája (képernyõ pixel)
        int mouseDown_startX=0;//bal felsõ pixel kezdõ koordinátája (ImgOffset.X)
        int mouseDown_startY=0;//bal felsõ pixel kezdõ koordinátája (ImgOffset.Y)
        Point imgOffset = new Point(0, 0); //ahova kell vonjon a Svgdoc-ot (svg mm --> pixel xform)
        /// <summary>
        /// Set on the first middle-button press and cleared on any button release, so the drag
        /// start point is captured only once per drag.
        /// </summary>
        bool mousePressed = false; // belsõ nagyítás bekapcsolva ha true
    
        const double zoomIncrementVal = 0.1;
        const double maxZoom = 64.0;
        const double minZoom = 2.3;
        /// <summary>
        /// Fit factor computed by ResetImage; the rendered bitmap already has this scale applied
        /// through svgDoc.Width and Height.
        /// </summary>
        double zoom = 1.0;

        double zoomSave = 8.0;
        Point imgOffsetSave = new Point(-190, -830);

        /// <summary>
        /// ActiveCarpet holds the carpet read from the selected file; RenderedCarpet is the last
        /// one passed to RenderCarpet and is drawn again after a resize.
        /// </summary>
        public Carpet ActiveCarpet = new Carpet();
        public Carpet RenderedCarpet = new Carpet();

        public static SvgDocument svgDoc;
        /// <summary>
        /// Unzoomed document size captured in FirstInitSvg; ResetImage multiplies it by zoom to get
        /// the on-screen size.
        /// </summary>
        public static SvgUnit defaultSvgW;
        public static SvgUnit defaultSvgH;
        /// <summary>
        /// Prefix placed before a button's text in OpenAsTxt to form the folder that gets searched.
        /// </summary>
        public static string filro = "";
        bool redraw = false;

        public Redform() {
            InitializeComponent();
        }

        /// <summary>
        /// On the first call the document and layers are built; later calls only empty the bar
        /// layer. Resetting the view box to the default size makes the zoomed Width and Height set
        /// by ResetImage scale the whole drawing.
        /// </summary>
        public void InitSvg() {
            if (svgDoc == null) FirstInitSvg(); else {
                WView.Children.Clear();
            }
            svgDoc.ViewBox = new SvgViewBox(0, 0, (float)defaultSvgW, (float)defaultSvgH);
            ResetImage();
        }

        /// <summary>
        /// Builds a layer sized like clthis containing a group with ID "SKIP" and a rectangle path
        /// from (0,0) to (Width,Height). The explicit green stroke of width 2 is assigned last, so
        /// it is the outline that ends up on the path.
        /// </summary>
        public SvgRenderRect CreateFrameDoc(SvgDocument clthis) {
            SvgRenderRect cdoc = new SvgRenderRect(false);
            EXI.CopySizes(cdoc, clthis);
            cdoc.Activate();//new activation
                          //A napló téglalap létrehozása
            SvgGroup pgrp = new SvgGroup();
            pgrp.ID = "SKIP";
            cdoc.Children.Add(pgrp);
            SvgPath panel = new SvgPath();
            PathBuilder.Reset(panel, 0,
                        new Vector(0, 0),
                    new Vector((float)cdoc.Width, 0),
                    new Vector((float)cdoc.Width, (float)cdoc.Height),
                    new Vector(0, (float)cdoc.Height)
                );
            cdoc.SetColors(Color.Blue, Color.White);
            cdoc.strokewidth = 10;
            cdoc.InitandActivate(1, 1, 0,svgWn.Height);//re init!

            PathBuilder.Close(panel);
            SvgCreat.Applyprops(panel);

            panel.Stroke = new SvgColourServer(Color.Green);
            panel.StrokeWidth = 2;
            pgrp.Children.Add(panel);
            return cdoc;
        }

        /// <summary>
        /// Creates three new layers bound to svgWn and a new document on every call, so any earlier
        /// content is discarded. Child order fixes paint order: frame holder, bars, text, roll
        /// symbols. The default size is copied from WView.
        /// </summary>
        public void FirstInitSvg() {
            SvgRenderRect holder;
            WView = new SvgRenderRect(svgWn);
            TextMask = new SvgRenderRect(svgWn);
            RollMask = new SvgRenderRect(svgWn);

            svgDoc = new SvgDocument();

            holder = CreateFrameDoc(WView);
            holder.ShapeRendering = SvgShapeRendering.GeometricPrecision;

            WView.ShapeRendering = SvgShapeRendering.GeometricPrecision;
            RollMask.ShapeRendering = SvgShapeRendering.Auto;

            svgDoc.Children.Add(holder);
            svgDoc.Children.Add(WView);
            svgDoc.Children.Add(TextMask);
            svgDoc.Children.Add(RollMask);

            EXI.CopySizes(svgDoc, WView);
            defaultSvgH = svgDoc.Height;
            defaultSvgW = svgDoc.Width;
        }

        /// <summary>
        /// Adds the path of each *.tec file directly inside folder (no subfolders) as a string item
        /// and returns how many were found.
        /// </summary>
        int AddwPath(string folder) {
            var ops = Directory.GetFiles(folder, "*.tec");
            for (int i = 0; i < ops.Length; i++) tecfiles.Items.Add(ops[i]);
            return ops.Length;
        }

        /// <summary>
        /// Always false, so the test branches in the load, resize and key-press handlers are
        /// skipped.
        /// </summary>
        bool IsTesting() {
            return false;
        }
        /// <summary>
        /// Order matters: registry root and language come first, then the SVG document must exist
        /// before RenderCarpet draws the empty ActiveCarpet and before any command-line folder or
        /// file is opened.
        /// </summary>
        private void Redform_Load(object sender, EventArgs e) {

            RegMgr.SetRegRoot(PxmlGen.Properties.Settings.Default.reg_root);

            this.Text = this.Text + " " + versionstring;

            XL.MainDlg(this, false, 0);
            InitSvg(); //ez inicializálja a Svgdoc objektumot is ha még nem volt
            ResetImage();

            Redraw();//empty

            if (IsTesting()) {
                OpenAsTxt("_sampx");
            }
            if (initiallist!=null)
            {
                if (initiallist.Count!=0) InitLBItems(initiallist, true);
            }
            RenderCarpet(ActiveCarpet);
            // Element 0 is the program path, so exactly two arguments are expected: a switch,
            // either /Folder or /File, followed by a path; any other count is ignored.
            string[] clas = Environment.GetCommandLineArgs();
            if (clas.Length == 3) {
                string parno = clas[2];
                if (clas[1] == "/Folder") {
                    if (!Directory.Exists(parno)) MsgBox.ShowFErr("DIrectory ({0}) does not exist!\nWrong command parameter /Folder!", parno); else
                        ConvertFolder(parno);
                }
                if (clas[1] == "/File") {
                    if (!File.Exists(parno)) MsgBox.ShowFErr("Folder ({0}) does not exist!\nWrong command parameter /File!", parno); else ShowOne(parno);
                }

            }
        }

        /// <summary>
        /// Rasterizes the whole document at its current zoomed size. On an exception the message is
        /// shown, MemBitmap stays null and no refresh happens, so the window keeps its last painted
        /// content until the next Paint.
        /// </summary>
        void Redraw() {
            try {
                MemBitmap?.Dispose();
                MemBitmap = svgDoc.Draw();
            } catch (Exception ex) {
                string message = "Fehler!! korrigieren Sie die Parameter!";
                message += ex.Message;
                MemBitmap = null;
                MessageBox.Show(message);
                return;
            }
            svgWn.Refresh();
        }

        /// <summary>
        /// Fits the default document into svgWn and centres it. Example: box 529x532 and default
        /// 1000x500 give zoomx 0.529 and zoomy 1.064, so zoom is 0.529; the document becomes
        /// 529x264 and the offset (0,133).
        /// </summary>
        void ResetImage() {
            int Border = 0;
            double zoomx = (svgWn.Width - Border - Border) / (float)defaultSvgW;
            double zoomy = (svgWn.Height - Border - Border) / (float)defaultSvgH;
            this.zoom = Math.Min(zoomx, zoomy);

            imgOffset.Y = (int)(svgWn.Height / 2 - ((float)defaultSvgH * zoom) / 2);
            imgOffset.X = (int)(svgWn.Width / 2 - ((float)defaultSvgW * zoom) / 2);
            svgDoc.Width = (int)((float)defaultSvgW * zoom);
            svgDoc.Height = (int)((float)defaultSvgH * zoom);
        }

        /// <summary>
        /// Draws one roll symbol for a carpet or sub-carpet inside extent xt: an optional labelled
        /// diagonal, two roll blocks at the top and bottom midpoints, a dashed red recolouring of
        /// the matching last bar, a shortened connector line and the two texts.
        /// </summary>
        void RenderRollSymb(string Postx, string infostr, Extents xt, bool drawdiagonal) {
            int holesbefore = RollMask.Children.Count;
            // Add elements to the middle of the list
            if (drawdiagonal) {//first diagonal
                RollMask.Line(xt.MinPt(), xt.MaxPt());
                Vector PD = PointFext.minus(xt.MaxPt(), xt.MinPt());
                var diasym = RollMask.TextV2(Postx, xt.MidPt(), eHorAlign.Center, eVerAlign.Center, angH.Deg(-PD.angle()), 0, 1.5f);
            }
            PointF drawpoint0 = new PointF((xt.MinPt().X + xt.MaxPt().X) / 2, xt.MaxPt().Y);
            PointF drawpoint1 = new PointF((xt.MinPt().X + xt.MaxPt().X) / 2, xt.MinPt().Y);
            float sheight = xt.MaxPt().Y - xt.MinPt().Y;
            RollMask.Xform(ref drawpoint0);
            RollMask.Xform(ref drawpoint1);
            float dHeight = drawpoint0.Y - drawpoint1.Y;
            // dHeight is the screen height of the extent after Xform. Example: dHeight -101.5
            // gives a factor of 0.5, while -406 gives 2, which is capped at 1, so blocks only ever
            // shrink.
            float factor = Math.Min(1, dHeight / (-203));//must shrink because there might be a virtual RS in the middle of a carpet
            Assembly _assembly = Assembly.GetExecutingAssembly();
            // The two blocks are read from embedded resources and tagged with Postx, so the
            // FindById lookups below can locate their parts and the last bar that RenderCarpet
            // named for the same position.
            _ = RollMask.AddBlock(_assembly.GetManifestResourceStream("WelroTix.Resources.roll1.xml"), drawpoint0.X, drawpoint0.Y, factor, Postx);
            _ = RollMask.AddBlock(_assembly.GetManifestResourceStream("WelroTix.Resources.roll2.xml"), drawpoint1.X, drawpoint1.Y, factor, Postx);

            // Find element

            SvgLine lB1 = WView.FindById("lastbar", Postx) as SvgLine;
            if (lB1 != null) {
                SvgCreat.SetStroke(lB1, Color.FromArgb(255, 0, 63));
                SvgUnitCollection dashvect = new SvgUnitCollection();
                dashvect.Add(15.8f);
                dashvect.Add(7.9f);
                lB1.StrokeDashArray = dashvect;
            }

            // The block's segment2 is hidden and replaced in WView by a line that starts 84*factor
            // pixels below the top block and ends at the bottom block, so the connector fits a
            // shrunken symbol.
            SvgLine segToShrink = RollMask.FindById("segment2", Postx) as SvgLine;
            if (segToShrink != null) {
                segToShrink.Display = "none";
                PointF shrinkto = new PointF(drawpoint0.X, drawpoint0.Y + 84 * factor);
                WView.Xform(ref shrinkto); WView.Xform(ref drawpoint1); // back to drawing coordinates, which Line transforms
                SvgLine dnsegment = WView.Line(shrinkto, drawpoint1);
                dnsegment.Stroke = segToShrink.Stroke;//like in the roll symbol xml

            }
            // Modify text
            SvgText rsTxt1 = RollMask.FindById("POStxt", Postx) as SvgText;
            if (rsTxt1 != null) rsTxt1.Text = Postx;
            SvgText rsTxt2 = RollMask.FindById("Itxt", Postx) as SvgText;
            if (rsTxt2 != null) {
                rsTxt2.Text = infostr;
                SvgPath txtbg = RollMask.TextBox(rsTxt2);
                SvgCreat.SetFill(txtbg, Color.White);
                SvgCreat.SetStroke(txtbg, Color.Empty);
                // Moving the white box to the child count recorded on entry places it before
                // everything added in this call, so it paints beneath the symbol and its text
                // instead of covering them.
                RollMask.Children.Remove(txtbg);//we use the old start index
                RollMask.Children.Insert(holesbefore, txtbg);
            }
        }

        /// <summary>
        /// Writes the start and end X values of bar s at its two ends. Example: QuerMas 200, Len
        /// 3000 and dx 50 give "250" and "3250"; the horizontal alignment is mirrored between pxml
        /// and tec carpets.
        /// </summary>
        void AddXText(float dx, Stab3d s, PointF sp, PointF ep, bool Ispxml) {
            if (!renderXvals) return;
            bool vert = false;
            float size = 0.6f;
            var qs = TextMask.TextV2((s.QuerMas + dx).ToString(), sp, Ispxml ? eHorAlign.Left : eHorAlign.Right, eVerAlign.Baseline, 0,0,size, vert);
            var qs2 = TextMask.TextV2((s.QuerMas + s.Len + dx).ToString(), ep, Ispxml ? eHorAlign.Right : eHorAlign.Left, eVerAlign.Baseline, 0,0,size, vert);
        }

        /// <summary>
        /// Rebuilds all three layers from acp and rasterizes them. X maps 15000 mm onto the layer
        /// width, and Y maps at least 10000 mm onto the height minus the scale strip. Example:
        /// height 532, strip 17 and length 8000 use 10000, so 0.0515 px/mm.
        /// </summary>
        void RenderCarpet(Carpet acp) {
            bool ShowLastBarAsRed = true;
            bool RenderBandDesc = false; // olvashatatlan
            WView.Children.Clear();
            TextMask.Children.Clear();
            RollMask.Children.Clear();

            SvgRenderRect DocHolder = (SvgRenderRect)svgDoc.Children.First();

            RenderedCarpet = acp;

            //pos.2 : abszcissza skála
            float Xmargin = 2;
            double Xscaleyts = Xmargin + TextMask.FontSize() * 1.5f;
            double CarpetLenTot = Math.Max((double)acp.Length_i, 10000.0f);
            float pixpermmX = (float)((float)(WView.Width) / 15000.0);
            float pixpermmy = (float)(((float)(WView.Height) - Xscaleyts) / CarpetLenTot);
            // When the scale strip is taller than the layer, the method returns with the layers
            // already cleared and without Redraw, so the old bitmap stays on screen.
            if (pixpermmy < 0) return;

            WView.Activate();
            // The status line stays blank for a carpet without bars; otherwise it lists number,
            // offsets, dimensions and masses.
            if(acp.Bars.Count==0) stlab.Text = "";else {
                string Tt = string.Format("NR: {0} Otc:{1} Opx:{2}  dXj(Wi): {3} dY(Le): {4} Weight: {5} kg (R:{6:0.00}/S:{7:0.00} )",
                    acp.Lfdnr, acp.BandOffset_tec, acp.BandOffset_pxml, acp.Width_i,acp.Length_i, acp.Weight,
                    acp.BarMass, acp.SpiralMass_pxml);
                Tt += string.Format("  (B:{0:0.00}m {1:0.00}kg)", acp.BandSumlen_pxml, acp.BandMass_pxml);
                stlab.Text = Tt;
            }
            // Every bar X is shifted by this base value and then mapped through ConvX before
            // scaling to pixels.
            float BarDX= acp.GetXBaseValue();
            float BandDX= acp.Ispxml ? acp.GetTecXBaseValue(acp.BandOffset_tec) : acp.GetPxmlXBaseValue(acp.BandOffset_pxml);
            WView.SetColors(Color.Blue, Color.Empty);
            Extents ext = new Extents();
            // lastisred is never set to true here, so the last bar is stroked blue; RenderRollSymb
            // later restrokes it red and dashed when it finds it by ID.
            bool lastisred = false; bool SubDivFrame = acp.SubCarps.Count != 0;
            for (int i = 0; i < acp.Bars.Count; i++) {
                Stab3d s = acp.Bars.ElementAt(i);
                float yorigin = s.Offset * pixpermmy;
                var p1 = new PointF(acp.ConvX(s.QuerMas + BarDX) * pixpermmX, yorigin);
                var p2 = new PointF(acp.ConvX(s.QuerMas + s.Len + BarDX) * pixpermmX, yorigin);
                ext.AddPt(p1);
                ext.AddPt(p2);
                var SegBar = WView.Line(p1, p2);
                SegBar.ShapeRendering= SvgShapeRendering.CrispEdges;
                if (i == acp.Bars.Count - 1) {//Last bar
                    SvgCreat.SetStroke(SegBar, lastisred ? Color.Red : Color.Blue);
                }
                // A sub-carpet's lastBar is one-based: lastBar 5 marks the bar at index 4, which
                // gets the lastbar ID and its X labels.
                if (SubDivFrame) {//every part has a last bar one smaller than the index here
                    foreach (var sb in acp.SubCarps)
                        if (sb.lastBar - 1 == i) {
                            SegBar.ID = "_" + sb.PosTxt() + "lastbar";
                            AddXText(BarDX, s, p1, p2, acp.Ispxml);
                        }
                } else {
                    if (i == acp.Bars.Count - 1) { //asign id to the last element
                        SegBar.ID = "_" + acp.PosTxt() + "lastbar";
                        AddXText(BarDX, s, p1, p2, acp.Ispxml);
                    }
                }
            }//single bars
            WView.SetColors(Color.LightGray, Color.Empty, 2);
            int MaxBand = acp.AnzBand;
            int ActBands = acp.Bands.Count;
            // The band count is fixed at 10 regardless of AnzBand, giving grey columns at 525,
            // 2075 and so on up to 14475 mm.
            MaxBand = 10;
            // When the first band is skipped, column 0 gets no band extent and Bands[0] is drawn
            // in column 1, which is why the band index is shifted by FullWoOffs.
            int FullWoOffs = acp.SkipFirstBand() ? 1 : 0;
            for (int i = 0; i < MaxBand; i++) {
                double dx = acp.ConvX(525 + i * 1550) * pixpermmX;
                var DxLine = WView.Line(dx, 0 * pixpermmy, dx, CarpetLenTot * pixpermmy);
                // Only pxml carpets overlay each band's start-to-end extent on its full-height
                // column line.
                if (i < ActBands + FullWoOffs && i >= FullWoOffs && acp.Ispxml) {
                    var s = acp.Bands[i - FullWoOffs];
                    var DsLine = WView.Line(dx, (double)(s.startY * pixpermmy), dx, (double)(s.endY * pixpermmy));
                }
            }//Bands
            // The offset line is drawn on WView and its label on TextMask, so the active layer is
            // switched and then restored to WView.
            if(renderOffset) {
                double dx = acp.ConvX((float)acp.GetXBaseValue()) * pixpermmX;
                var OffsLine = WView.Line(dx, 0 * pixpermmy, dx, CarpetLenTot * pixpermmy);
                SvgCreat.SetStroke(OffsLine, Color.Green);
                OffsLine.StrokeWidth = 1;

                TextMask.Activate();
                float yposb = 2;
                var offs = acp.Ispxml ? acp.BandOffset_pxml: acp.BandOffset_tec;
                TextMask.TextV2(offs.ToString(), new PointF((float)dx, yposb),
                    eHorAlign.Left, eVerAlign.Baseline, -90, 0, 0.6f);
                WView.Activate();
            }

            //Add symbols
            WView.SetColors(Color.Blue, Color.Wheat);
            // A carpet without sub-carpets gets a single roll symbol around all of its bars;
            // otherwise each sub-carpet gets its own symbol over the extent it reports.
            if (acp.SubCarps.Count == 0 && acp.Bars.Count>0) {
                string infostr = string.Format("{0}/{1}mm {2:0} kg", acp.Length_i, acp.Width_i, acp.Weight);
                RenderRollSymb(acp.PosTxt(), infostr, ext, ShowLastBarAsRed);
            }
            int X1 = 0, X2 = 0, Len = 0;
            foreach(SubCarpet sb in acp.SubCarps) {
                sb.GetDims(out X1, out X2, out Len);
                Carpet sc = sb.GetCarpet();
                string infoss= string.Format("{0}/{1}mm {2} kg", sc.Length_i, sc.Width_i, sc.Weight);
                RenderRollSymb(sb.PosTxt(), infoss, sb.GetExtent(BarDX,pixpermmX,pixpermmy), ShowLastBarAsRed);
            }
            TextMask.Activate();
            string Ds = "";
            int idx = 0;
            foreach (BandData sb in acp.Bands) {
                Ds += string.Format("\n{0}. ds = {1}", idx++, sb.SpiralDs);
            }

            //write out x pos
            int DS = 525;
            for (int i = 0; i < MaxBand; i++) {
                double dx = acp.ConvX(525 + i * 1550) * pixpermmX;
                float yposb = (float)WView.Height - Xmargin;
                if (renderBandNr) {
                    var TNr = TextMask.TextV2((i + 1).ToString(), new PointF((float)dx, yposb),
                        eHorAlign.Center, eVerAlign.Bottom, 0, 0, 1.0f);
                }
                if (renderBandX) {
                    var TX = TextMask.TextV2(DS.ToString(), new PointF((float)dx, yposb),
                        eHorAlign.Center, eVerAlign.Bottom, 0, 0, 1.0f);
                }
                DS += 1550;
                // RenderBandDesc is false, so per-band spiral labels are not written.
                if (i < ActBands + FullWoOffs && acp.Ispxml && !(i < FullWoOffs) && RenderBandDesc) {
                    var s = acp.Bands[i - FullWoOffs];
                    yposb -= TextMask.FontSize() + 0;
                    var TT = TextMask.TextV2(s.SpiralDs.ToString(), new PointF((float)dx, yposb),
                        eHorAlign.Center, eVerAlign.Bottom, 0, 0, 0.5f);
                }
            }//Bands
            Redraw();

        }

        /// <summary>
        /// Removing and reinserting the item at the same index makes the list box repaint its text,
        /// because it does not notice a changed ToString on its own.
        /// </summary>
        void Addprefi(string prefi) {
            // get the selected item
            int selectedIndex = tecfiles.SelectedIndex;
            // make sure the selection is valid
            if (selectedIndex == -1) return;

            CarpFile cf = (CarpFile)tecfiles.Items[selectedIndex];
            cf.SetPrefix(prefi);
            tecfiles.Items.RemoveAt(selectedIndex);
            tecfiles.Items.Insert(selectedIndex, cf);
        }

        /// <summary>
        /// indx must be a valid list index; the item is reinserted at the same position so the new
        /// suffix is displayed.
        /// </summary>
        void Addsuffix(int indx, string suffi) {
            CarpFile cf = (CarpFile)tecfiles.Items[indx];
            cf.SetSuffix(suffi);
            tecfiles.Items.RemoveAt(indx);
            tecfiles.Items.Insert(indx, cf);
        }

        /// <summary>
        /// Returns null when nothing is selected; every list item is expected to be a CarpFile.
        /// </summary>
        CarpFile SelectedCarpFile() {
            int selectedIndex = tecfiles.SelectedIndex;
            // make sure the selection is valid
            if (selectedIndex == -1) return null;
            return (CarpFile)(tecfiles.Items[selectedIndex]);
        }

        string SelectedFilePath() {
            CarpFile carpFile = SelectedCarpFile();
            if (carpFile == null) return null;
            return carpFile.FilewPath();
        }

        /// <summary>
        /// Also called with null arguments by the mode buttons. In red mode the reduced file path
        /// is read instead; when reading fails the previous drawing stays, otherwise the side
        /// picture follows the format and the carpet is redrawn.
        /// </summary>
        private void tecfiles_SelectedIndexChanged(object sender, EventArgs e) {
            // make sure the selection is valid
            CarpFile sc = SelectedCarpFile(); if (sc == null) return;

            string Path = sc.FilewPath();
            if (RedMode.Checked) Path = sc.RedFilewPath();

            if (!ActiveCarpet.ReadXMLorTEC(Path)) return;
         if (ActiveCarpet.Ispxml) robotpic.Image = Resources.progress2; else robotpic.Image = Resources.hundegger2;
            RenderCarpet(ActiveCarpet);
        }

        /// <summary>
        /// With a non-empty list and no selection, the first item is selected, which in turn
        /// triggers its rendering.
        /// </summary>
        bool IsTecValid() {
            if (tecfiles.Items.Count == 0) {
                MsgBox.ShowF(XL.T("Keine Dateien ausgewählt!"));
                return false;
            }
            if (tecfiles.SelectedIndex == -1) tecfiles.SelectedIndex = 0;
            return true;
        }

        //Gets the pdf filename to concatenate the labels
        string GetPdfFileName(CarpFile cf, bool hasmorefile) {

            string ret = cf.OnlyPath();
            if (hasmorefile) ret += @"\Labels.pdf"; else ret += @"\Label_" + cf.FileNamwoExt() + ".pdf";
            return ret;

        }

        private void onelabel_Click(object sender, EventArgs e) {
            return;
        }

        /// <summary>
        /// Converts every listed tec file into a pxml inside the ToPxml subfolder of its original
        /// folder. The first pxml encountered stops the loop, so files processed before it remain
        /// written. Band steps run in order: build, compute the other offset, recalculate, then
        /// reverse.
        /// </summary>
        private void combine_Click(object sender, EventArgs e) {
            if (tecfiles.Items.Count == 0) { MsgBox.ShowFErr(XL.T("Select tec/pxml folder first!")); return; }
            //all files are tecs wo Ispxml
            Cursor.Current = Cursors.WaitCursor;
            for (int i = 0; i < tecfiles.Items.Count; i++) {
                CarpFile sf = (CarpFile)tecfiles.Items[i];
                Carpet cp = new Carpet();
                // An unreadable file has shown its error and is skipped.
                if (!cp.ReadXMLorTEC(sf.FilewPath())) continue;
                if (cp.Ispxml) { MsgBox.ShowFErr("pxml folder opened!");Cursor.Current = Cursors.Default; return; }
                cp.BuildTecBands();
                cp.CalcOtherBandOffset();
                cp.RecalcBands(false);
                cp.Bands.Reverse();
                string fn = sf.GetOriginalDir() + "\\ToPxml" + @"\" + sf.FileNamwoExt() + ".pxml";
                cp.WritePXML(fn);
                
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Rebuilds the list from MultiCarpet and restores the previous index, which must still fit
        /// the new list; -1 leaves nothing selected.
        /// </summary>
        void SyncLBItems() {
            int selectedIndex = tecfiles.SelectedIndex;
            tecfiles.Items.Clear();
            foreach (CarpFile dat in MultiCarpet.GetCarpetFiles()) tecfiles.Items.Add(dat);
            tecfiles.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Registers the files with MultiCarpet, then shows each with the part of its folder after
        /// the common prefix. Example: root\a\x.tec and root\b\y.tec give the prefix "root\" of
        /// length 5 and subfolders "a\" and "b\". Selecting index 0 at the end renders the first
        /// file.
        /// </summary>
        void InitLBItems(List<string> files,bool clearlist = true) {
            if (files == null) return;
            MultiCarpet.Init(files);
            if (clearlist) tecfiles.Items.Clear();
            if (files.Count == 0) {
                MessageBox.Show(XL.T("Datei nicht gefunden."));
                return;
            }
            string onepath = Path.GetDirectoryName(files[0]) + @"\";
            int identli = onepath.Length;
            for (int i = 0; i < files.Count(); i++) {
                for(int j=0;j<Math.Min(onepath.Length, files[i].Length);j++) {
                    if(onepath[j]!=files[i][j]) {
                        if(j<identli) identli = j;
                        break;
                    }
                }
            }
            var carpfiles = MultiCarpet.GetCarpetFiles();
            foreach (var cf in carpfiles) {
                string onf = cf.GetOriginalDir() + @"\";
                cf.SetSubDir(onf.Substring(identli));
                tecfiles.Items.Add(cf);
            }
            tecfiles.SelectedIndex = 0;
        }

        private void openfolder_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// The sender is either a folder string or a button whose text is appended to filro; the
        /// tec and pxml files found there replace the list.
        /// </summary>
        void OpenAsTxt(object sender) {
            var str = sender as string;
            if (str == null) {
                Button B = sender as Button; if (B == null) return;
                str = B.Text;
            }
            var z = filro + str;
            InitLBItems(UtilB.Find_Tec_Pxml(z));
        }
        private void button3_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button5_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button6_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button1_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button4_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }


        private void automate_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
           
        }

        private void button7_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button8_Click(object sender, EventArgs e) {
            OpenAsTxt(sender);
        }

        private void button2_Click(object sender, EventArgs e) {
            ActiveCarpet.ShowInfoDlg("button2click");
        }

        /// <summary>
        /// The language is applied again only if the dialog changed the stored LangIndex.
        /// </summary>
        private void settings_Click(object sender, EventArgs e) {
            var langIndex = MProgUtils.RegMgr.ReadInt("LangIndex", 0);
            settingsdlg dialog = new settingsdlg();
            dialog.ShowDialog();
            if (langIndex!= MProgUtils.RegMgr.ReadInt("LangIndex", 0)) {
                langIndex = MProgUtils.RegMgr.ReadInt("LangIndex", 0);
                XL.MainDlg(this, true, langIndex);
            }
        }

        /// <summary>
        /// Rereads the selected file and writes it back to the same path with every bar set to
        /// length 11000 at position 0 and the width set to 11000.
        /// </summary>
        private void Wrxml_Click(object sender, EventArgs e) {
            CarpFile sf = SelectedCarpFile(); if (sf == null) return;
            string Path = sf.FilewPath();
            if (!ActiveCarpet.ReadXMLorTEC(Path)) return;
            foreach (Stab3d sb in ActiveCarpet.Bars) {
                sb.Len = 11000;
                sb.QuerMas = 0;
            }
            ActiveCarpet.Width_i = 11000;
            ActiveCarpet.WriteTec(Path, false);
        }

        /// <summary>
        /// Skipped while the form is under 300 pixels in either direction or no bitmap exists; the
        /// bitmap is drawn unscaled at imgOffset, since zoom is already applied to it.
        /// </summary>
        private void swgWn_Paint(object sender, PaintEventArgs e) {
            if (this.Width < 300 || this.Height < 300) return;
            if (MemBitmap == null) return;
            //moves the image on the swgWn.

            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            e.Graphics.DrawImage(MemBitmap, imgOffset);
        }

        private void swgWn_Click(object sender, EventArgs e) {
           
        }

        private void swgWn_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Middle) {
                if (!mousePressed) {
                    mousePressed = true;
                    mouseDown_Loc = e.Location;
                    mouseDown_startX = this.imgOffset.X;
                    mouseDown_startY = this.imgOffset.Y;
                    svgWn.Cursor = Cursors.SizeAll;
                }
            }
        }

        private void swgWn_MouseEnter(object sender, EventArgs e) {
            
        }

        /// <summary>
        /// The offset is the drag start plus the total mouse movement, not an increment. Example:
        /// start offset (10,20), press at (100,100), mouse at (130,90) gives (40,10). Only a
        /// repaint is needed because the bitmap is unchanged.
        /// </summary>
        private void swgWn_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Middle) { //move image
                Point Mloc = e.Location;
                int deltaX = Mloc.X - this.mouseDown_Loc.X;
                int deltaY = Mloc.Y - this.mouseDown_Loc.Y;
                this.imgOffset.X = this.mouseDown_startX + deltaX;
                this.imgOffset.Y = this.mouseDown_startY + deltaY;
                this.svgWn.Refresh();
            }
        }

        /// <summary>
        /// Any button release ends a drag and restores the normal cursor.
        /// </summary>
        private void swgWn_MouseUp(object sender, MouseEventArgs e) {
            svgWn.Cursor = Cursors.Default;
            mousePressed = false;
        }

        /// <summary>
        /// Restores the fitted, centred view after panning.
        /// </summary>
        private void swgWn_DoubleClick(object sender, EventArgs e) {
            ResetImage();
            Redraw();
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e) {
            ResetImage();
            Redraw();
        }

        /// <summary>
        /// Relays out the form: buttons sit 90 px above the bottom, and the split container height
        /// is rounded down to a multiple of the 16-px list row plus 4. Example: form height 700
        /// gives 590, then 36 rows, then 580. The SVG document is rebuilt for the new size and
        /// RenderedCarpet is drawn again.
        /// </summary>
        private void RedForm_ResizeEnd(object sender, EventArgs e) {
            int xtraspace = 140;
            if (!IsTesting()) xtraspace = 110;
            foreach (Control ct in Controls) {
                Button bt = ct as Button;
                if (bt != null) {
                    bt.Top = Height - 90;
                }
            }
            int rpwidth = robotpic.Width;
            sContainer.Width = this.Width - rpwidth - 50;
            pictop.Left = this.Width - 30 - rpwidth;
            picbott.Left = this.Width - 30 - rpwidth;

            int toadjust = this.Height - xtraspace;
            int num16 = toadjust / 16;
            sContainer.Height = num16 * 16 + 4;

            picbott.Top = sContainer.Height - picbott.Height + 40-robotpic.Height;
            robotpic.Top = sContainer.Height - robotpic.Height + 40;
            robotpic.Left = pictop.Left;

            tecfiles.Height = sContainer.Height;
            FirstInitSvg();
            // The side pictures are hidden when the container is 330 px tall or less.
            bool picvisible = sContainer.Height > 330;
            picbott.Visible = picvisible;
            pictop.Visible = picvisible;
            RenderCarpet(RenderedCarpet);
        }

        /// <summary>
        /// The fill alternates white and yellow on each draw call through the shared wh flag rather
        /// than by item index, and the text is drawn at the item's top-left corner.
        /// </summary>
        private void tecfiles_DrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();
            if (e.Index < 0) return;
            Graphics g = e.Graphics;
            if (wh) g.FillRectangle(Brushes.White, e.Bounds); else g.FillRectangle(Brushes.Yellow, e.Bounds);
            wh = !wh;
            // draw the text

            ListBox lb = (ListBox)sender;
            g.DrawString(lb.Items[e.Index].ToString(), e.Font, Brushes.Black, new PointF(e.Bounds.X, e.Bounds.Y));

            // If the ListBox has focus, draw a focus rectangle around the selected item.
            e.DrawFocusRectangle();
        }


        bool wh = true;

        /// <summary>
        /// Returns the first item marked with the "**" prefix, or null when none is marked.
        /// </summary>
        CarpFile getMarkedCarpfile() {
            for (int i = 0; i < tecfiles.Items.Count; i++) {
                CarpFile cs = (CarpFile)tecfiles.Items[i];
                if (cs.GetPrefix() == "**") return cs;
            }
            return null;
        }
        /// <summary>
        /// Keeps at most one "**" mark: existing marks are cleared first, then the selected item is
        /// marked, reinserted so its text refreshes, and reselected because removal drops the
        /// selection.
        /// </summary>
        private void Select_Click(object sender, EventArgs e) {
            CarpFile cs = SelectedCarpFile(); if (cs == null) return;
            int selectedIndex = tecfiles.SelectedIndex;
            //first de-mark previous selection
            bool updatereq = false;
            for (int i=0;i<tecfiles.Items.Count;i++) {
                CarpFile cc = (CarpFile)tecfiles.Items[i];
                if (cc.GetPrefix()== "**") {
                    cc.SetPrefix("");
                    tecfiles.Items.RemoveAt(i);
                    tecfiles.Items.Insert(i, cc);//de marking
                    updatereq = true;
                }
            }
            cs.SetPrefix("**");
            tecfiles.Items.RemoveAt(selectedIndex);
            tecfiles.Items.Insert(selectedIndex, cs);
            tecfiles.SelectedIndex = selectedIndex;
        }

        private void addit_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// The two mode buttons act as a pair; switching re-reads the selected file in the new
        /// mode.
        /// </summary>
        private void RedMode_Click(object sender, EventArgs e) {
            RedMode.Checked = true;
            OrignalMode.Checked = false;
            tecfiles_SelectedIndexChanged(null, null);
        }

        private void OrignalMode_Click(object sender, EventArgs e) {
            RedMode.Checked = false;
            OrignalMode.Checked = true;
            // Original mode converts all files again before the selected one is re-read.
            TecConverter.ConvertAll();
            tecfiles_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Relayout runs only in the maximized or normal state, so minimizing leaves the layout
        /// alone.
        /// </summary>
        private void Redform_Resize(object sender, EventArgs e) {
            if (WindowState == FormWindowState.Maximized || WindowState == FormWindowState.Normal) {
                RedForm_ResizeEnd(sender, e);
            }
        }

        private void bands_Click(object sender, EventArgs e) {
            ActiveCarpet.ShowInfoDlg("bandsclick");
        }

        /// <summary>
        /// Returns 1 when a memory-mapped file with this name already exists and 0 otherwise,
        /// reporting either outcome in a message box; the view and mapping are released at once.
        /// </summary>
        int MakeMapfil() {
            string Name = "PROGRESS";
            MemoryMappedFile mmf = null;
            try {
                mmf = MemoryMappedFile.OpenExisting(Name);
            } catch (Exception) { }
            if (mmf != null) {
                MsgBox.ShowF("opening {0} success", Name);
                var va = mmf.CreateViewAccessor();
                va.Dispose();
                mmf.Dispose();
                return 1;
            } else MsgBox.ShowF("fail opening {0}", Name);
            return 0;
        }

        private void ListBands_Click(object sender, EventArgs e) {
            ActiveCarpet.ShowInfoDlg("INFODLG");
        }

        /// <summary>
        /// The designer stores the string "0" while the click handler stores ints, so the
        /// comparison goes through ToString to cover both.
        /// </summary>
        bool OffsetEnabled() {
            return Bandoffset.Tag.ToString()=="1";
        }

        private void Bandoffset_Click(object sender, EventArgs e) {
            if(OffsetEnabled()) {
                Bandoffset.Image= Resources.bandinactive;
                Bandoffset.Tag=0;
            }else {
                Bandoffset.Image = Resources.bandactive;
                Bandoffset.Tag = 1;
            }
        }

        /// <summary>
        /// Keys are ignored unless testing is enabled.
        /// </summary>
        private void tecfiles_KeyPress(object sender, KeyPressEventArgs e) {
            if (!IsTesting()) return;
            if (e.KeyChar == 'a') ActiveCarpet.ShowInfoDlg("a pressed");
            if (e.KeyChar == 't') {
                string savepath= @"d:\__C#\BamLabel\Sample\Writtentec\t1.tec";
                ActiveCarpet.WriteTec(savepath, false);
                MsgBox.ShowF("tec written to {0}", savepath);

            }
        }

        private void svgWnd_DoubleClick(object sender, EventArgs e) {
            ResetImage();
            Redraw();
        }

        /// <summary>
        /// Lists a single file through the usual list setup, which also selects and renders it.
        /// </summary>
        void ShowOne(string file) {
            List<string> df = new List<string>();
            df.Add(file);
            InitLBItems(df);
        }

        /// <summary>
        /// The dialog returns null when cancelled, and then nothing changes.
        /// </summary>
        private void openone_Click(object sender, EventArgs e) {
            string onefile = MProgUtils.Util.OpenFileDlg("tec files (*.tec)|*.tec|pxml files (*.pxml)|*.pxml", "Select file,Project", MProgUtils.Util.GetExePath());

            if (onefile != null) ShowOne(onefile);
        }

        /// <summary>
        /// Shows the found files unconverted first, clears the converter's output list, converts
        /// each file, then replaces the list with the converted outputs and saves them in
        /// initiallist.
        /// </summary>
        void ConvertFolder(string foldr) {
            var grp = UtilB.Find_Tec_Pxml(foldr);
            InitLBItems(grp);//ld it first without converting
            TecConverter.files.Clear();
            if (grp.Count == 0) {
                MsgBox.Show("There are no tec files to convert!");
                return;
            }else for (int i = 0; i < grp.Count; i++) TecConverter.ConvertOne(grp[i]);
            var convertedfiles = TecConverter.files;
            if (convertedfiles.Count != 0) {
                Redform.initiallist = convertedfiles;
                InitLBItems(Redform.initiallist);
            } else MsgBox.Show("No converted files");
        }

        /// <summary>
        /// A custom dialog is used because it exposes the chosen folder through its target text
        /// box.
        /// </summary>
        private void Open_Click(object sender, EventArgs e) {
            openfolder of = new openfolder();//openFileDialog open folder does not allow any control
            DialogResult res= of.ShowDialog();
            if (res != DialogResult.OK) return;//nothing convert this files found in folder

            ConvertFolder(of.target.Text);
        }

        /// <summary>
        /// Lists the folder's tec and pxml files without converting them.
        /// </summary>
        private void SimpleOpen_Click(object sender, EventArgs e) {
            openfolder of = new openfolder();//openFileDialog open folder does not allow any control
            DialogResult res = of.ShowDialog();
            if (res != DialogResult.OK) return;//nothing convert this files found in folder

            var grp = UtilB.Find_Tec_Pxml(of.target.Text,true,true);
            InitLBItems(grp);

        }

    }
}
