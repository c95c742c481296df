using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MProgUtils;


namespace LandaTro
{
    public static class MultiCarpet
    {
        static List<CarpFile> AllFiles = null;
        static List<Carpet> AllEle = null;
        
        static string RedPath = "";
        static bool BandIsMoveable = false;
        static int TolerancebyCover = 10;

        public static string GetOutputDir()
        {
            return RedPath;
        }

        public static void SetBandIsMoveable(bool ismoveable)
        {
            BandIsMoveable = ismoveable;
        }

        public static bool SetOutputDir(string diri)
        {
            if (!Util.EnsureFolder(diri))
            {
                MsgBox.ShowFErr("'{0}' is an invalid directory (wrong access rights?) ", diri);

                return false;
            }
            RedPath = diri;
            return true;
        }

        /// <summary>
        /// Clears each file's suffix and output path so that a new run starts from nothing.
        /// </summary>
        static void NewIteration()
        {
            foreach (var iter in AllFiles)
            {
                iter.SetSuffix("");
                iter.SetRedPath("");
            }
        }

        /// <summary>
        /// Keeps no partial list: if any path does not exist, both lists are emptied and false is
        /// returned.
        /// </summary>
        static public bool Init(List<string> files)
        {
            if (AllEle == null)
            {
                AllEle = new List<Carpet>();
                AllFiles = new List<CarpFile>();
            }
            else
            {
                AllEle.Clear();
                AllFiles.Clear();
            }
            foreach (var iter in files)
            {
                if(!File.Exists(iter))
                {
                    AllEle.Clear();
                    AllFiles.Clear();
                    return false;
                }

                CarpFile cf = new CarpFile(iter);
                AllFiles.Add(cf);
            }

            return true;
        }

        static public List<CarpFile> GetCarpetFiles()
        {
            return AllFiles;
        }

        /// <summary>
        /// Looks up by Lfdnr and returns null if nothing matches.
        /// </summary>
        static Carpet FindEle(int EleNr)
        {
            for (int i = 0; i < AllEle.Count; i++)
                if (AllEle[i].Lfdnr == EleNr) return AllEle[i];
            return null;
        }

        /// <summary>
        /// Returns the index of the smallest value strictly greater than after, or -1 if there is
        /// none. Repeated calls walk the positions in ascending order.
        /// </summary>
        static int NxtIndx(List<int> Nums, int after)
        {
            int chosen = -1;
            int current = Int32.MaxValue;
            for (int i = 0; i < Nums.Count; i++)
            {
                if (Nums[i] < current && Nums[i] > after)
                {
                    current = Nums[i];
                    chosen = i;
                }
            }
            return chosen;
        }

        /// <summary>
        /// Returns null when inner_Bot can be combined into outer_Top. Otherwise it returns the
        /// first limit broken, checked in order: layer, carpet count, kg/m, length, bar count,
        /// range.
        /// </summary>
        static string CombineError(
            Carpet inner_Bot,
            Carpet outer_Top,
            double maxlen, int maxkgm, int maxpc, int maxelepc)
        {
            if (inner_Bot.LageIndex() != outer_Top.LageIndex())
                return "Different reinforcement layers";
            double bots_Weight = inner_Bot.Weight + outer_Top.Weight;
            // Lengths are added with a 300 gap and truncated to whole metres for the limit check.
            // Example: 20000 + 25800 + 300 gives 46.
            int Elementlength = (inner_Bot.Length_i + outer_Top.Length_i + 300) / 1000;
            int barCount = inner_Bot.Bars.Count + outer_Top.Bars.Count;
            int topsfirstQuer;
            int quers = outer_Top.FirstRowMaxLen(out topsfirstQuer);
            int innerWidth = inner_Bot.Width_i;
            int elementOffset = 1;
            innerWidth -= elementOffset;
            // A multicarpet that already holds maxelepc children is refused, whatever its weight
            // or length.
            if (outer_Top.SubCarps.Count == maxelepc) return string.Format("maximal {0} carpets in multicarpet  ", maxelepc);
            // Combined weight per metre, taken over the outer carpet's width. Example: 900 kg over
            // a width of 12000 gives 75 kg/m.
            double kgPerM = bots_Weight * 1000.0 / outer_Top.Width_i;
            if (kgPerM > maxkgm) return string.Format("combined weight would be {0:0} kg/m (max is {1} kg/m)", kgPerM, maxkgm);
            if (Elementlength > maxlen) return string.Format("combined length would be {0}", Elementlength);
            if (barCount > maxpc) return string.Format("combined bar count would be {0}", barCount);
            Stab3d sb = outer_Top.AppendingRange();
            int offsetOfInnerLeft = inner_Bot.GetXBaseValue() - sb.QuerMas;
            // An inner carpet starting less than TolerancebyCover left of the range counts as
            // aligned. Further left, it is moved 1550 to the right, in the same way as
            // CombineCarpets.
            if (offsetOfInnerLeft < 0)
            {
                //If inner starts somewhere above half of or bars will drop from element
                if (offsetOfInnerLeft > -TolerancebyCover) //set fix only if inner is left
                    offsetOfInnerLeft = 0;
                else
                    offsetOfInnerLeft += 1550;//instruct inner to shift by 1.55 m to right - if inner cover by >tolerance
            }
            //even if innerts stars at x=49 m, it still can reach 98m. Abort only if it cannot reach end of ele even after shift!
            if (inner_Bot.Width_i + offsetOfInnerLeft - TolerancebyCover > sb.Len)
                return string.Format("Relevant range for carpet {0} from: X={1}..{2} len = {3} inner width: {4} + ({5}) Inner carpet must be smaller than outher!",
                    outer_Top.CombiPosTxt(), sb.QuerMas, sb.QuerMas + sb.Len, sb.Len, inner_Bot.Width_i, offsetOfInnerLeft);
            // Toleranz soll innere Matte wegen Überdeckung kleiner sein muessen
            if (inner_Bot.Width_i - TolerancebyCover > sb.Len)
                return string.Format("Relevant range for carpet {0} from: X={1}..{2} len = {3} inner width: {4}",
                    outer_Top.CombiPosTxt(), sb.QuerMas, sb.QuerMas + sb.Len, sb.Len, inner_Bot.Width_i);
            return null; // all ok!
        }

        public static bool ProzessFiles()
        {
            // Sets a registry root only when none has been set yet, before any limits are read.
            if (RegMgr.GetRegRoot() == "unknown")
                RegMgr.SetRegRoot(@"Software\MELMEREN\Red");

            // Clears suffixes and output paths from an earlier run, so files not combined this
            // time show no old state.
            NewIteration();//Abbrechung nach Abarbeitung mancher Funk ==> noch nicht alle Paths verändert aber Headline anders
            // Deletes each file's output directory and reloads every carpet from disk; a file that
            // cannot be read has shown its error and stops the run.
            if (!BuildElementList(true)) return false;

            if (AllEle.Count < 2)
            {
                MsgBox.ShowFErr(XL.T("Es müssen zum Kombinieren mindestens 2 Dateien geben!"));
                return false;
            }

            if (!Util.CanWriteTo(AllEle[0].OrigPath))
            {
                MsgBox.ShowFErr(XL.T("Keine Schreibrechte in das Verzeichnis!"));
                return false;
            }

            bool atLastOne = false;
            string posstr = "";
            List<int> Positions = new List<int>();
            bool upsXML = AllEle[0].Ispxml;
            // Position numbers must be unique, because FindEle looks up carpets by number and the
            // first match wins.
            foreach (var e in AllEle)
            {
                int pop = e.PosInt();
                posstr += string.Format("\nP:{0} width: {1} \toffset {2} \tfirstbarle {3} \tlastbarle {4}",
                    pop, e.Width_i, e.BandOffset_tec, e.Bars[0].Len, e.Bars.Last().Len);
                foreach (var p in Positions)
                    if (p == pop) //doppelte Einfügung verhindern
                    {
                        MsgBox.ShowFErr(XL.T("Elementposition in der Liste doppelt vergeben!"));
                        if (pop == -1)
                            MsgBox.ShowFErr("BAMTECRED ({0})", pop);
                        else
                            MsgBox.ShowFErr("Nr: {0}", pop);
                        return false;
                    }
                Positions.Add(e.PosInt());

            }
            int lastPosition = 0;
            posstr = "";
            List<int> sortedPositions = new List<int>();
            // Builds sortedPositions in ascending position order. Only positions above 0 are taken, since
            // lastPosition starts at 0.
            while (true)
            {
                int fn = NxtIndx(Positions, lastPosition);
                if (fn == -1) break;
                lastPosition = Positions[fn];
                posstr += string.Format("\n{0} Nr = {1}", fn, Positions[fn]);
                sortedPositions.Add(Positions[fn]);
            }
            //sortedPositions ist jetzt sortiert erstellt
            string reportPath = Path.GetDirectoryName(AllEle[0].OrigPath) + "\\Combination_report.txt";
            string tmpPath = Path.GetDirectoryName(AllEle[0].OrigPath) + "\\filer.tmp";

            var encoding = Encoding.GetEncoding("Windows-1250");
            using StreamWriter sw = new StreamWriter(reportPath, false,encoding);

            int maxMassm = RegMgr.ReadInt("MaxMassm", 100);
            // Bar count and carpet count stay effectively unlimited unless the IsTesting registry
            // value is 1.
            int maxPiecs = 10000;
            int maxPc_Element = 100;
            double maxLen = Util.GetDouble(RegMgr.ReadStr("MaxLen", ""), 50);
            sw.WriteLine("Maximal weigth/m: {0} kg/m", maxMassm);
            sw.WriteLine("Maximal weigth (for 15m width): {0} kg", maxMassm * 15);
            sw.WriteLine("Maximal length: {0} m", maxLen);
            if (RegMgr.ReadInt("IsTesting", 0) == 1)
            {
                maxPiecs = RegMgr.ReadInt("MaxPc", 200);
                maxPc_Element = RegMgr.ReadInt("MaxPcEle", 20);
                sw.WriteLine("Maximal bar count: {0} pcs", maxPiecs);
                sw.WriteLine("Maximal Element count: {0} pcs", maxPc_Element);
            }

            sw.WriteLine("{0} files in selected directory:", sortedPositions.Count);
            foreach (var iter in sortedPositions)
            {
                Carpet carpet = FindEle(iter);
                string line = string.Format(
                    "Nr:{0} File:{1} L:{2} mm B:{3} mm offs:{4} weight:{5:0} kg",
                    carpet.PosInt(), carpet.OrigPath, carpet.Length_i, carpet.Width_i,
                    carpet.Ispxml ? carpet.BandOffset_pxml : carpet.BandOffset_tec, carpet.Weight);
                sw.WriteLine(line);
            }

            Carpet outer = null;
            Carpet current = FindEle(sortedPositions[0]);
            string nameab = "";
            List<CarpFile> combinedFiles = new List<CarpFile>();
            // Greedy chain: each next carpet is tried as the inner of the current combination. On
            // failure, the current one is written out and the failed carpet starts a new chain.
            for (int i = 1; i < sortedPositions.Count; i++) //will try to integrate all next carpets into current
            {
                Carpet candidate = FindEle(sortedPositions[i]);
                string reportLine = string.Format(
                    "Try to combine {0}(topmost/outher) with {1}(bottom/inner)...",
                    current.CombiPosTxt(), candidate.PosInt());
                string error = CombineError(candidate, current, maxLen, maxMassm, maxPiecs, maxPc_Element);
                if (error != null)
                {
                    reportLine += string.Format(" Fail >> {0}", error);
                    // Setting outer makes the block below write the finished combination and give
                    // its path to the files that went into it.
                    outer = current;
                    current = candidate;
                }
                else
                {
                    reportLine += " is possible ";
                    atLastOne = true;
                    Carpet combi = CombineCarpets(candidate, current, tmpPath);
                    nameab = nameab + "_" + candidate.PosTxt();
                    // The return value is discarded here.
                    current.GetRedFilewPath(nameab, false);
                    int lixt = current.indexToList;
                    if (lixt != -1)
                    {
                        CarpFile interfile1 = AllFiles[lixt];
                        combinedFiles.Add(interfile1);
                        // A carpet with no children yet is marked RED; every other source carpet
                        // is marked as absorbed.
                        if (current.SubCarps.Count == 0)
                            interfile1.SetSuffix(" (RED)");
                        else interfile1.SetSuffix(" (-)");
                    }
                    lixt = candidate.indexToList;
                    if (lixt != -1)
                    {
                        CarpFile interfile2 = AllFiles[lixt];
                        combinedFiles.Add(interfile2);
                        interfile2.SetSuffix(" (-)");
                    }
                    current = combi;
                }

                sw.WriteLine(reportLine);
                if (outer != null)
                {
                    string e = outer.WriteAsRed(nameab); //Erstellung File
                    sw.WriteLine("Write {0} to file {1} Integrated elements: {2}", outer.CombiPosTxt(), e, combinedFiles.Count);
                    foreach (var iter in combinedFiles) //Für alle Files in Liste der Reportdatei. Pfad bekanntgeben
                    {
                        iter.SetRedPath(outer.GetRedFilewPath(nameab, false));
                    }
                    combinedFiles.Clear();
                    outer = null;
                    nameab = "";
                }
            }
            // The last chain is always written, even if nothing was combined into it.
            string name = current.WriteAsRed(nameab);
            sw.WriteLine("Write {0} to file {1} subcps {2}", current.CombiPosTxt(), name, combinedFiles.Count);
            foreach (var iter in combinedFiles)
            {
                iter.SetRedPath(current.GetRedFilewPath(nameab, false));
            }
            sw.Close();
            // Carpets were built with filer.tmp as their path; the file is removed once all output
            // is written.
            File.Delete(tmpPath);
            if (!atLastOne)
            {
                MsgBox.ShowF(XL.T("Es konnte kein Teppich kombiniert werden!"));
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// indexToList links each carpet back to its entry in AllFiles. Reading stops at the first
        /// file that fails, leaving AllEle only partly filled.
        /// </summary>
        static bool BuildElementList(bool deldir)
        {
            AllEle.Clear();
            for (int c = 0; c < AllFiles.Count; c++)
            {
                var iter = AllFiles[c];
                Carpet car = new Carpet();

                if (deldir)
                {
                    string d = iter.GetRedDirectory();
                    if (Directory.Exists(d))
                    {
                        try
                        {
                            // A folder that cannot be deleted is reported, and processing goes on.
                            Directory.Delete(d, true);
                        }
                        catch (Exception e)
                        {
                            string message = XL.T("Ordner lässt sich nicht löschen!");
                            message += e.Message;
                            MessageBox.Show(message);
                        }
                    }
                }
                iter.SetCarpet(car);
                car.indexToList = c;
                if (!car.ReadXMLorTEC(iter.FilewPath())) return false;
                AllEle.Add(car);
            }
            return true;
        }

        // Baut innere Matte in äussere Matten Bar liste
        static Carpet CombineCarpets(Carpet inner, Carpet outer,
            string filerpath)
        {
            Carpet comb = new Carpet(inner, outer, filerpath);
            // Gap of 300 between the last inner bar and the first outer bar; CombineError adds the
            // same 300 when it checks the combined length.
            int blenouter = inner.Bars.Last().Offset + 300;
            // Outer bars are moved across by this difference so that they line up with the inner
            // carpet's X base.
            int dif = outer.GetXBaseValue() - inner.GetXBaseValue();

            //Matte soll - wenn möglich - in Überdeckungshälfte bleiben.
            Stab3d sb = outer.AppendingRange();
            int offleft = inner.GetXBaseValue() - sb.QuerMas;
            int shift_inner = 0;
            if (offleft < 0)
            {
                if (offleft > -TolerancebyCover)
                {   //If inner starts just right to border (up to Tolerance) ==> don't change it
                    offleft = 0;
                }
                else
                {
                    // A shift of 1550 moves the inner carpet right past the overlap. Without it
                    // the inner bars would start left of the outer carpet's appending range.
                    shift_inner = 1550;//instruct inner to shift by 1.55 m to right
                    //4000-1550-1550=900 >> two bars covering right end --> reduce to one
                    offleft += 1550;
                }
            }
            int offright = sb.Len - inner.Width_i - offleft;//Distance beetween right end of inner and right side
            //shift inner to right, drop bars from right but keep 900 from outer
            while (offright - 1550 > offleft)
            {
                shift_inner += 1550;
                offright -= 1550;
                offleft += 1550;
            }
            // A positive value means more room is left on the left than on the right. Half of it
            // is the move that would centre the inner carpet.
            var idif = offleft - offright; //Afterwards count of bars to drop from right side instead of from left!
            int howfarcanmove = comb.MaxBarShiftFromCenter(); //idealerweise soll inner exakt in der Mitte liegen.
            //eine verschiebung aber nur erlaubt wenn nicht von einem zum anderen Rand  geschoben werden muss
            if (BandIsMoveable)
                shift_inner -= Math.Max(-howfarcanmove, Math.Min(howfarcanmove, idif / 2));  //inner soll in der Mitte der Matte sein soweit möglich

            // Only the bars in comb are shifted; the inner carpet's own bars keep their QuerMas.
            foreach (var e in comb.Bars) e.QuerMas += shift_inner;
            foreach (var e in comb.Bars)
                if (e.QuerMas < 0) MsgBox.ShowF("Error negative quermass!");
            foreach (var e in outer.Bars)
            {
                Stab3d b = new Stab3d(e);
                b.Offset += blenouter;
                b.QuerMas += dif;
                comb.Bars.Add(b);
            }

            // The first combination adds the inner carpet as child 0 with first index 0, because
            // its bars come first in comb.Bars.
            if (comb.SubCarps.Count == 0) //insert this (parent-self) carpet as childe at pos 0 
            {
                SubCarpet sc = new SubCarpet(comb, inner);
                sc.SetFirstIndex(0);
                comb.SubCarps.Add(sc);
            }
            // The outer bars follow the inner bars, so child indexes of the outer carpet are moved
            // up by the inner bar count.
            int cntoff = inner.Bars.Count;

            if (outer.SubCarps.Count == 0) //if outer carp has no childs, then add IT as childe of new carpet
            {
                SubCarpet sc = new SubCarpet(comb, outer);
                sc.SetFirstIndex(cntoff);
                comb.SubCarps.Add(sc);
            }
            else
            {
                foreach (var e in outer.SubCarps) //for all Childs of outer - add POINTER to new carpet
                {
                    SubCarpet sc = new SubCarpet(comb, e);
                    sc.AddFirstIndex(cntoff);
                    comb.SubCarps.Add(sc);
                }
            }
            // Last indexes, size, bands and weight are recalculated only after all bars and
            // children are in place. Weight is the bar, band and spiral mass rounded to the
            // nearest whole number.
            comb.SetLastIndexes();
            comb.Recalc_Wi_Le();
            comb.RecalcBands(false);
            comb.Weight = (int)(comb.BarMass + comb.BandMass_pxml + comb.SpiralMass_pxml + 0.5);
            return comb;
        }
    }

}
