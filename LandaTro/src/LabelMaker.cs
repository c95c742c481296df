/*
 * Builds a PDF of labels for mat files read into Carpet objects. The constructor opens a
 * PdfDocument and creates the fonts. Each AddLabel call appends one or two A6-sized pages per
 * file, while AddLabelTalvozo fills four 74 mm slots on a shared A4 page, and CreatePdf writes the
 * file at the end. Texts come from the mat data unless OverrideTexts has stored a replacement.
 * Layout options are read from registry values through RegMgr, and ErrCode carries a failure
 * forward so that later calls return early.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using PdfFileWriter;
using MProgUtils;

namespace LandaTro
{
	public class LabelMaker
	{
		PdfDocument docu;
		PdfFont NormalFont;
		PdfFont BoldFont;
		string pdffilename;
		/// <summary>
		/// Ten override slots filled by OverrideTexts; a null slot means the value is taken from
		/// the mat file.
		/// </summary>
		string [] tx;
		private string logopath;
        /// <summary>
        /// 0 on success, 1 when the document could not be created, 2 after AddLabel met a missing
        /// file; any non-zero value makes AddLabel, AddLabelTalvozo and CreatePdf return it at
        /// once.
        /// </summary>
        private int ErrCode;

        public LabelMaker(string filename)
		{
			try
			{
		     docu=new PdfDocument(filename);
            }
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message);
                // After this early return the fonts, tx and logopath stay null, so callers should
                // test IsFileError before adding labels.
                this.ErrCode = 1;
				return;
			}
			tx=null;
            this.ErrCode = 0;
            // Logos are read from the application folder until SetLogoPath changes it.
            logopath= Application.StartupPath;
            PdfInfo info = PdfInfo.CreatePdfInfo(docu);
			info.Title("MELMEREN Label");
            info.Author("Example Software GmbH");
            info.Keywords("MELMEREN,AutoCAD,StatiCAD,Bewehrung");
            info.Subject("MELMEREN Label (Version 1.0)");

			NormalFont=PdfFont.CreatePdfFont(docu,"Arial",FontStyle.Regular,true);
			BoldFont=PdfFont.CreatePdfFont(docu,"Arial",FontStyle.Bold,true);
	        pdffilename=filename;
			tx=new string[10];
			for (int i =0; i<tx.Length; i++)
				tx[i]=null;
	    }
        public bool IsFileError()
        {
            return (this.ErrCode == 1);
        }
		private double ToPt(double mmval)
		{
			return mmval/0.352777778;
		}
        /// <summary>
        /// Draws an image file scaled to heinmm millimetres high with its aspect ratio kept. It
        /// returns false without drawing when the file does not exist; the callers ignore that
        /// result, so missing pictures are simply left out.
        /// </summary>
        private bool InsPicture(bool isuserpic, string filename, PdfDocument docu, PdfContents conti, double heinmm, double x, double y = 10)
        {
            // User pictures come from logopath and the others from the application folder; a
            // backslash is added between folder and name.
            string imagef = isuserpic?logopath:Application.StartupPath;
            imagef += "\\";
            imagef+= filename;
           if (!File.Exists(imagef)) 
            {
                return false;
            }

            PdfImage img = new PdfImage(docu);
            img.Resolution = 96;
            img.ImageQuality = 50;
            img.LoadImage(imagef);
            PointD dim = new PointD(ToPt(105), ToPt(148.5));
            // The graphics state is saved so that the Translate below is undone by
            // RestoreGraphicsState and does not shift later drawing.
            conti.SaveGraphicsState();
            double imghl=ToPt(heinmm);
            // Width follows from the pixel aspect ratio: heinmm 20 is about 56.7 pt high, and a
            // 200 x 100 pixel image (ratio 0.5) then becomes about 113.4 pt wide.
            double ratio = 1.0*img.HeightPix/img.WidthPix;
            double imgwl= imghl/ratio;
            PdfRectangle rect;
            // x == 0 centres the image across the 105 mm width, and in this branch y goes to
            // Translate as is, in points; the other branch converts both x and y from millimetres.
            if (x == 0)
            {
                double x1 = (dim.X - imgwl) / 2;
                conti.Translate(x1, y);
                rect = img.ImageSizePosition(imgwl, imgwl * ratio, ContentAlignment.MiddleCenter);
            }
            else {
             conti.Translate(ToPt(x), ToPt(y));
             rect = img.ImageSizePosition(imgwl, imgwl * ratio, ContentAlignment.MiddleCenter);
            }

            conti.DrawImage(img, rect.Left, rect.Bottom, rect.Width, rect.Height);
            conti.RestoreGraphicsState();
            return true;
        }
        public void SetLogoPath(string path)
        {
            // Removes one trailing backslash because InsPicture adds its own. An empty path makes
            // Substring throw, because its start index would be -1.
            string chk = path.Substring(path.Length - 1);
            if (chk[0]=='\\')  // nimmt einen evtl. "\" am Stringende weg
                path = path.Substring(0, path.Length-1);

            logopath = path;
        }
        public void OverrideTexts(
            string Hersteller_name, string Hersteller_str, string Hersteller_PLZ, string Hersteller_tel, string Hersteller_fax,
            string ProjNr, string Baustelle, string Bauteilbez, string BauteilNr, string Projektvollname)
        {
            // A null argument leaves its slot unchanged, so repeated calls accumulate; an empty
            // string does override and prints as empty.
            if (Hersteller_name != null) tx[0] = Hersteller_name;
            if (Hersteller_str!= null) tx[1] = Hersteller_str;
            if (Hersteller_PLZ!= null) tx[2] = Hersteller_PLZ;
            if (Hersteller_tel != null) tx[3] = Hersteller_tel;
            if (Hersteller_fax != null) tx[4] = Hersteller_fax;
            if (ProjNr != null) tx[5] = ProjNr;
            if (Baustelle!= null) tx[6] = Baustelle;
            if (Bauteilbez!= null) tx[7] = Bauteilbez;
            if (BauteilNr!= null) tx[8] = BauteilNr;
            if (Projektvollname!= null) tx[9] = Projektvollname;
            
        }
        /// <summary>
        /// Returns null, and no QR code is drawn, when there is no carpet or its Nr is null or
        /// empty.
        /// </summary>
        private PdfImage DoQr(Carpet carp)
        {
   
            if (carp == null)
                return null;
            if (carp.Nr == null)
                return null;
            if (carp.Nr.Length == 0)
                return null;

            PdfFileWriter.QREncoder qr = new PdfFileWriter.QREncoder();
            // Highest error correction level, one-unit modules and a four-module quiet zone.
            qr.ErrorCorrection = PdfFileWriter.ErrorCorrection.H;
            qr.ModuleSize = 1;
            qr.QuietZone = 4;

            // The encoded text is Nr, a space and the project number, followed for non-pxml
            // carpets by a space and the drawing number; Nr M12 with project 4711 from a pxml file
            // gives M12 4711.
            string toe=carp.Nr+" ";
            toe+= tx[5]==null?carp.BtData.ProjNr:tx[5];

            if (!carp.Ispxml)
            {
                toe += " ";
                toe += tx[8] == null ? carp.BtData.DwgNr_pxml : tx[8];
            }
            qr.Encode(toe);

            PdfImage img = new PdfImage(docu);
            img.LoadImage(qr);
            return img;
        }
		public int AddLabel(string tecpath)
		{
            // The registry root is set before any RegMgr.ReadInt below, so the settings come from
            // this key unless a root was already chosen.
            if (RegMgr.GetRegRoot() == "unknown")
                RegMgr.SetRegRoot(@"Software\MELMEREN\Label");

            bool qr_doaway = true;
            if (ErrCode != 0)
				return ErrCode;

			// 105 x 148.5 mm in points, the size of each label page.
			PointD dim=new PointD(ToPt(105), ToPt(148.5));

			PointD dim1=new PointD(ToPt(105), ToPt(0));
			PointD dim2=new PointD(ToPt(0), ToPt(148.5));
			PointD dim3=new PointD(ToPt(0), ToPt(0));

            if (!File.Exists(tecpath))
            {
                MessageBox.Show(String.Format("Path does not exist '{0}'", tecpath));
                // Storing 2 in ErrCode makes every later AddLabel and CreatePdf call on this
                // object return 2.
                return ErrCode=2;
            }
            Carpet tPl = new Carpet();
            tPl.ReadXMLorTEC(tecpath);
			PdfPage page = new PdfPage(docu, dim.X, dim.Y);
			PdfContents conti = new PdfContents(page);

            int pctTx1 = RegMgr.ReadInt("Tx1Fact", 100);
            // Tx1Fact is a percentage that scales only the first address line: 80 gives 15 * 80 /
            // 100 = 12 pt, and 0 is read as 100.
            if (pctTx1 == 0)
				 pctTx1= 100;

			/* Komponenten-ID */
			double imgHei=30;

			double btNrTxtWid=ToPt(50);
            double halfWid = dim.X / 2;
			btNrTxtWid=ToPt(40);
			// The address lines start 30 mm from the left edge.
			btNrTxtWid=ToPt(30);

            double linOffs = 5;

			// ***************** Adresse
			  
			double txtWid=15;

			// Heights are in millimetres from the bottom of the page, which is the PDF origin; the
			// three address lines sit at 110, 105 and 100 mm.
			double txt0=110;
			double txt1=txt0-linOffs;
			double txt2=txt1-linOffs;

		    // Each address field uses its override slot if one is set, and otherwise the first
		    // address of the mat file.
		    string telSt = tx[3] == null ? tPl.alleAddr[0].Tel : tx[3];
		    string fax = tx[4] == null ? tPl.alleAddr[0].Fax : tx[4];
		    string stNr = tx[1] == null ? tPl.alleAddr[0].Strasse : tx[1];

            double btAdrHorOffs = 92;
            double btAdrHorOffs1 = btAdrHorOffs - linOffs;

			conti.DrawText(NormalFont, txtWid*pctTx1/100,  btNrTxtWid, ToPt(txt0), TextJustify.Left, 0, Color.Black, Color.Black, tx[0]==null?tPl.alleAddr[0].Name1+" "+tPl.alleAddr[0].Name2:tx[0]);
			conti.DrawText(NormalFont, txtWid,  btNrTxtWid, ToPt(txt1), TextJustify.Left, 0, Color.Black, Color.Black, stNr);
			conti.DrawText(NormalFont, txtWid,  btNrTxtWid, ToPt(txt2), TextJustify.Left, 0, Color.Black, Color.Black, tx[2]==null?tPl.alleAddr[0].PLZAndOrt:tx[2]);
		    // The phone and fax lines are drawn only when their text is not empty, at 92 and 87
		    // mm.
		    if (telSt != "")
		        conti.DrawText(NormalFont, txtWid, btNrTxtWid, ToPt(btAdrHorOffs), TextJustify.Left, 0, Color.Black, Color.Black, "Fon:" + telSt);
		    if (fax != "")
		        conti.DrawText(NormalFont, txtWid, btNrTxtWid, ToPt(btAdrHorOffs1), TextJustify.Left, 0, Color.Black, Color.Black, "Fax:" + fax);

            // ***************** Projekt
            double pNrDecr=20;
			double bauWid=8;

			double prHorOffs=75;

			double bauHorOffs=prHorOffs-bauWid;
            double printRowHorOffs = bauHorOffs - bauWid;
            double btAutrHorOffs = printRowHorOffs - bauWid;

			string zeOrtText=(tx[5]==null?tPl.BtData.ProjNr:tx[5])+" ";
		    string projOrtBez = tx[9] == null ? tPl.BtData.ProjBez : tx[9];
            zeOrtText+= projOrtBez;
            PdfFont zeOrtFont;
            zeOrtFont=NormalFont;

			// Long project texts shrink from the 20 pt base: up to 24 characters keep full size,
			// while 33 characters give 27 / 36 = 0.75, so 15 pt.
			double zeOrtDecr=Math.Min(1,27.0/(zeOrtText.Length+3));
			// The project and component texts are centred 4 mm right of the page middle, at 75 and
			// 67 mm height.
			double zeOrtOffs=halfWid+ToPt(4);
            conti.DrawText(zeOrtFont, pNrDecr * zeOrtDecr, zeOrtOffs, ToPt(prHorOffs), TextJustify.Center, 0, Color.Black, Color.Black, zeOrtText);
            conti.DrawText(zeOrtFont, pNrDecr, zeOrtOffs, ToPt(bauHorOffs), TextJustify.Center, 0, Color.Black, Color.Black, tx[8] == null ? tPl.BtData.Component_pxml : tx[8]);
            // DoFill = 1 paints a 30 mm band across the bottom in a colour picked by LageIndex.
            // Values other than 1 to 4 keep the starting colour, and the second page uses the same
            // colour.
            bool fillem = RegMgr.ReadInt("DoFill", 0) == 1;
            Color intmedGrey = Color.FromArgb(0x9c, 0x9d, 0x9f);

            if (fillem)
            {
                conti.SaveGraphicsState();
                int lage = tPl.LageIndex();
                if (lage == 1)
                    intmedGrey = Color.FromArgb(0x9d, 0x9d, 0x9c);
                if (lage == 2)
                    intmedGrey = Color.FromArgb(0x16, 0x41, 0x94);
                if (lage == 3)
                    intmedGrey = Color.FromArgb(0xdc, 0x0d, 0x15);
                if (lage == 4)
                    intmedGrey = Color.FromArgb(0x02, 0x99, 0x39);
                conti.SetColorNonStroking(intmedGrey);
                conti.DrawRectangle(dim3, new SizeD(dim1.X, ToPt(30)), PaintOp.Fill);
                conti.RestoreGraphicsState();
            }

            // The mat number below is printed in 30 pt bold, centred at 48 mm height.
            double btNrPixHorOffs = 48;
			// ***************** Bauteil
			conti.DrawText(BoldFont, imgHei, dim.X / 2, ToPt(btNrPixHorOffs), TextJustify.Center, 0, Color.Black, Color.Black, tPl.Nr);

			// ***************** L/B/Gew.
			string lbg=XL.T("L/B");
			// Weight is rounded half up by adding 0.5 before truncation, so 12.6 kg prints as 13.
			int faw=(int)(tPl.Weight+0.5);
			lbg=lbg+":"+String.Format("{0}/{1} mm {2} kg", tPl.Width_i, tPl.Length_i, faw);
			
			conti.DrawText(zeOrtFont, txtWid, halfWid, ToPt(btNrPixHorOffs - bauWid - 2), TextJustify.Center, 0, Color.Black, Color.Black, lbg);

	        int imgWid = 26;
	        string fifi = "MelmeRen_int2.jpg";
	        // The type picture and its height in millimetres depend on MelmerenType; any other
	        // value keeps the default picture at 26 mm.
	        if (tPl.MelmerenType == "RED")
	        {
	            fifi = "MelmeRen-RED.jpg";
	            imgWid = 22;

            }
            else if (tPl.MelmerenType == "Wall Plate" || tPl.MelmerenType=="Wand" || tPl.MelmerenType=="Wall")
            {
                fifi = "melmeren wall2.jpg";
                imgWid = 20;

            }
            else if (tPl.MelmerenType == "MELMEREN DYN" || tPl.MelmerenType == "DYN")
	        {
	            fifi = "MELMEREN DYN.jpg";
	            imgWid = 23;
	        }
	        InsPicture(false, fifi, docu, conti, imgWid, linOffs, 0);

	        PdfImage img = DoQr(tPl);
	        // The QR code sits 75 mm from the left at the bottom edge and is 26 mm wide.
	        if (img != null)
	            conti.DrawImage(img, ToPt(75), ToPt(0), ToPt(26));

            // Logo files from the logo path are placed near the top of the page.
            InsPicture(true, "2.bmp", docu, conti, 29, 75, 117);
            InsPicture(true, "1.bmp", docu, conti, 26, 10, 120);


            // SinglePage = 1 ends after the first page, so each mat gets one page instead of two.
            if (RegMgr.ReadInt("SinglePage", 0) == 1)
				return 0;

            // *************** now write second page
            PdfPage page1 = new PdfPage(docu, dim.X, dim.Y);
            PdfContents conti1 = new PdfContents(page1);

            if (fillem)
            {
                // With DoFill the whole second page is filled in the same colour, and then a white
                // strip from 25 to 45 mm height is laid over it.
                conti1.SaveGraphicsState();
                conti1.SetColorNonStroking(intmedGrey);
                conti1.DrawRectangle(dim3, new SizeD(dim.X, dim.Y), PaintOp.Fill);
                {
                    conti1.SetColorNonStroking(Color.White);
                    PointD pd = new PointD(ToPt(0), ToPt(25));
                    conti1.DrawRectangle(pd, new SizeD(dim.X, ToPt(20)), PaintOp.Fill);
                }
                conti1.RestoreGraphicsState();
            }

            if (qr_doaway)
            {
                // The QR code is drawn at 32 mm height across the full page width.
                if (img != null)
                    conti1.DrawImage(img, ToPt(0), ToPt(32), dim.X);
            }

            conti1.DrawText(BoldFont, imgHei, dim.X / 2, ToPt(28), TextJustify.Center, 0, Color.Black, Color.Black, tPl.Nr);

			// x == 0 centres the picture, and 7 is taken as points for the vertical offset.
			InsPicture(false, fifi, docu, conti1, 20, 0, 7);

			return 0;
		}

        public enum eLayout
        {
            /// <summary>
            /// LayoutIndex from the registry is cast to this enum; eA6 is 0, and any value other
            /// than the two Talvozo layouts draws only the shared parts.
            /// </summary>
            eA6, eTalvozoTxt, eTalvozoQR
        }


        /// <summary>
        /// Static, so the current A4 page is shared by every LabelMaker instance.
        /// </summary>
        public static PdfContents gl_cont = null;

		/// <summary>
		/// Places the mat in slot nth of four on an A4 sheet, slot 0 at the top. nth == 0 starts a
		/// new page, even when its mat file is missing, so calls must go in order 0 to 3 and
		/// gl_cont is shared between them.
		/// </summary>
		public int AddLabelTalvozo(string tecpath, int nth)
		{
            if (RegMgr.GetRegRoot() == "unknown")
                RegMgr.SetRegRoot(@"Software\MELMEREN\Label");

            bool qr_doaway = true;
			if (ErrCode != 0)
				return ErrCode;

   

            double W = 210;
            double H = 297;
			PointD dim=new PointD(ToPt(W), ToPt(H));

			PointD dim1=new PointD(ToPt(W), ToPt(0));
			PointD dim2=new PointD(ToPt(0), ToPt(74));
			PointD dim3=new PointD(ToPt(0), ToPt(0));
            if (nth == 0)
            {
                PdfPage page = new PdfPage(docu, dim.X, dim.Y);
                gl_cont = new PdfContents(page);
            }
            PdfContents conti = gl_cont;
            if (!File.Exists(tecpath))
            {
                MessageBox.Show(String.Format("Path does not exist '{0}'", tecpath));
                // A missing file returns 1 without setting ErrCode, so its slot stays blank and
                // later calls carry on.
                return 1;
            }
            Carpet tPl=new Carpet();
            tPl.ReadXMLorTEC(tecpath);
            // Slot 0 is the top quarter: nth 0 gives yl = 225 mm and nth 3 gives 3 mm, with the
            // slots 74 mm apart.
            double yl = (3 - nth) * 74.0 + 3;

            int pctTx1 = RegMgr.ReadInt("Tx1Fact", 100);
            if (pctTx1 == 0)
				 pctTx1= 100;

			/* Komponenten-ID */
			double imgHei=30;

			double btNrTxtWid=ToPt(50);
            double halfWid = dim.X / 2;
			btNrTxtWid=ToPt(40);
			btNrTxtWid=ToPt(30);
			
			double linOffs = 5;

			// ***************** Adresse
			  
			double txtWid=15;

            double txt0 = 110;
			double txt1=txt0-linOffs;
			double txt2=txt1-linOffs;
            double btAdrHorOffs = 92;
            double btAdrHorOffs1 = btAdrHorOffs - linOffs;

		    string telSt = tx[3] == null ? tPl.alleAddr[0].Tel : tx[3];
		    string fax = tx[4] == null ? tPl.alleAddr[0].Fax : tx[4];

            double prTxWidth = 20;
            double prTxPrHorOffs = 8;

            double prHorOffs=75;
			double txtProHorOffs=prHorOffs-prTxPrHorOffs;
            double txt2ProhorOffs = txtProHorOffs-prTxPrHorOffs;
            double txt3ProhorOffs = txt2ProhorOffs - prTxPrHorOffs;

			// ***************** Projekt
			string zeOrtTextNr=(tx[5]==null?tPl.BtData.ProjNr:tx[5]);
			string zeOrtText=zeOrtTextNr+" ";
            string projOrtBez= tx[9] == null ? tPl.BtData.ProjBez : tx[9];
            zeOrtText += projOrtBez;
            PdfFont zeOrtFont;
            zeOrtFont=NormalFont;

			double zeOrtDecr=Math.Min(1,27.0/(zeOrtText.Length+3));
			double zeOrtOffs=halfWid+ToPt(4);

            bool fillem = RegMgr.ReadInt("DoFill", 0) == 1;
            fillem = false;
            Color intmedGrey = Color.FromArgb(0x9c, 0x9d, 0x9f);

            if (fillem)
            {
                conti.SaveGraphicsState();
                int lage = tPl.LageIndex();
                if (lage == 1)
                    intmedGrey = Color.FromArgb(0x9d, 0x9d, 0x9c);
                if (lage == 2)
                    intmedGrey = Color.FromArgb(0x16, 0x41, 0x94);
                if (lage == 3)
                    intmedGrey = Color.FromArgb(0xdc, 0x0d, 0x15);
                if (lage == 4)
                    intmedGrey = Color.FromArgb(0x02, 0x99, 0x39);
                conti.SetColorNonStroking(intmedGrey);
                conti.DrawRectangle(dim3, new SizeD(dim1.X, ToPt(30)), PaintOp.Fill);
                conti.RestoreGraphicsState();
            }

            PdfContents cont2a = conti;
            // From here on, coordinates are in millimetres and are converted by the Ext helpers;
            // for nth 1 (yl = 151) this text sits at 203 mm.
            Ext.DrawTextT(cont2a, NormalFont, 10, 21, 2 * 26 + yl, TextJustify.Left, 0, Color.Black, Color.Black, "Auftrag");
            Ext.DrawTextT(cont2a, BoldFont, 13, 41, 2 * 26 + yl, TextJustify.Left, 0, Color.Black, Color.Black, zeOrtTextNr);

            Ext.DrawTextT(cont2a, NormalFont, 10, 21, 27 + 15 + yl, TextJustify.Left, 0, Color.Black, Color.Black, "Projekt");
            Ext.DrawTextT(cont2a, BoldFont, 13, 41, 27 + 15 + yl, TextJustify.Left, 0, Color.Black, Color.Black, projOrtBez);

            double btNrPixAttOffs = 48;

            // ***************** Bauteil
            Ext.DrawTextT(cont2a, BoldFont, linOffs * 5, 21, 8 + yl, TextJustify.Left, 0, Color.Black, Color.Black, tPl.Nr);
            LabelMaker.eLayout labl = (LabelMaker.eLayout)RegMgr.ReadInt("LayoutIndex", 0);


            // eTalvozoTxt repeats the order and project texts in a right-hand column at 130 mm.
            if (labl == eLayout.eTalvozoTxt)
            {
                Ext.DrawTextT(cont2a, NormalFont, 10, 130, 2 * 26 + yl, TextJustify.Left, 0, Color.Black, Color.Black, "Auftrag");
                Ext.DrawTextT(cont2a, BoldFont, 12, 130, 37 + yl, TextJustify.Left, 0, Color.Black, Color.Black, zeOrtTextNr);
                Ext.DrawTextT(cont2a, BoldFont, 12, 130, 26 + yl, TextJustify.Left, 0, Color.Black, Color.Black, projOrtBez);

            }
            // The number is always repeated, centred at 166 mm in 22 pt.
            Ext.DrawTextT(cont2a, BoldFont, 22, 166, 8 + yl, TextJustify.Center, 0, Color.Black, Color.Black, tPl.Nr);

            // ***************** L/B/Gew.
            string lbg=XL.T("L/B");
			int faw=(int)(tPl.Weight+0.5);
			// Unlike in AddLabel, the weight goes on its own line below the dimensions.
			lbg=lbg+":"+String.Format("{0}/{1} mm", tPl.Width_i, tPl.Length_i);
            Ext.DrawTextT(cont2a, zeOrtFont, txtWid, 22, 27 + yl, TextJustify.Left, 0, Color.Black, Color.Black, lbg);
            Ext.DrawTextT(cont2a, zeOrtFont, txtWid, 22, 19 + yl, TextJustify.Left, 0, Color.Black, Color.Black, "Gewicht: "+faw.ToString()+" kg");

		    {
                int imgWid = 26;
		        string fifi = "MelmeRen_int2.jpg";
		        if (tPl.MelmerenType == "RED")
		        {
		            fifi = "MelmeRen-RED.jpg";
		            imgWid = 22;

                }
                else if (tPl.MelmerenType == "Wall Plate" || tPl.MelmerenType=="Wand" || tPl.MelmerenType=="Wall")
                {
                    fifi = "melmeren wall2.jpg";
                    imgWid = 20;

                }
                else if (tPl.MelmerenType == "MELMEREN DYN" || tPl.MelmerenType == "DYN")
		        {
		            fifi = "MELMEREN DYN.jpg";
		            imgWid = 23;
		        }
		        // The type picture is drawn twice, 17 mm high, at 78 and 145 mm from the left.
		        InsPicture(false, fifi, docu, cont2a, 17, 78, 51 + yl);
		        InsPicture(false, fifi, docu, cont2a, 17, 145, 51 + yl);


                PdfImage img = DoQr(tPl);
                if (img != null)
		        {
                    int szenQrAdd5=3;
                    // The QR code is widened by 3 mm and moved 3 mm left, so it covers 88 to 121
                    // mm; eTalvozoQR adds a 38 mm copy at 146 mm.
                    Ext.DrawImageT(cont2a, img, 91 - szenQrAdd5, 4.5 + yl, 30 + szenQrAdd5, false);
                    if (labl == eLayout.eTalvozoQR)
                        Ext.DrawImageT(cont2a, img, 146, 14 + yl, 38, false);
		        }
            }

			return 0;
		}
        public int CreatePdf(bool startpdfreader=true)
        {
            if (ErrCode != 0)
                return ErrCode;

            // Writes the whole document to the file name given to the constructor.
            docu.CreateFile();

            bool exte = true;
            if (exte && startpdfreader)
            {
                // Starts a process with the PDF file name as its target, unless startpdfreader is
                // false.
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo = new ProcessStartInfo(pdffilename);
                proc.Start();
            }
            return ErrCode;
        }

	}
}
