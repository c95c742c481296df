/*
 * Converts mat files listed in an existing named memory-mapped file into XML files beside them.
 * ConvertAll reads the list and hands each path to ConvertOne, which runs a fixed sequence of
 * Carpet calls and records both paths in files.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace LandaTro
{
    public class TecConverter
    {
        /// <summary>
        /// Input and output path pairs, cleared at the start of each ConvertAll.
        /// </summary>
        public static List<string> files = new List<string>();
        // =========================================================================
        public static void ConvertOne(string tecpath)
        {
            // Replaces the last three characters with pxml, so D:\x\m1.tec becomes D:\x\m1.pxml;
            // names need a three-character extension.
            string pxml_path = tecpath.Substring(0, tecpath.Length - 3);
            pxml_path += "pxml";
            Carpet cp = new Carpet();
            cp.ReadTec(tecpath);
            cp.BuildTecBands();
            cp.CalcOtherBandOffset();
            cp.RecalcBands(false);
            cp.WritePXML(pxml_path);
            files.Add(tecpath);
            files.Add(pxml_path);
        }
        /// <summary>
        /// Entry point to do the conversion.
        /// </summary>
        /// <returns>Number of converted files</returns>
        public static int ConvertAll()
        {
            files.Clear();
            MemoryMappedFile shared_mem = null;
            try
            {
                // A missing mapping ends the run with 0, and the exception is swallowed.
                shared_mem = MemoryMappedFile.OpenExisting("MMFTEC1");
            }
            catch (Exception)
            {
            }
            if (shared_mem == null)
                return 0;

            MemoryMappedViewAccessor mmVA = shared_mem.CreateViewAccessor();
            int pos = 0;
            // The block holds 2-byte UTF-16 units: the file count, then each path as its length
            // followed by its characters.
            int nrFiles = mmVA.ReadChar(pos);
            pos += 2;
            try
            {
                for (int i_tec = 0; i_tec < nrFiles; i_tec++)
                {
                    int pathlength = mmVA.ReadChar(pos);
                    pos += 2;

                    string tecpath = "";
                    for (int i_chars = 0; i_chars < pathlength; i_chars++)
                    {
                        char ch = mmVA.ReadChar(pos);
                        pos += 2;
                        tecpath += ch.ToString();
                    }
                    ConvertOne(tecpath);
                }
            }
            finally
            {
                // Also reached when a conversion throws, so the view and the mapping are released.
                mmVA.Dispose();
                shared_mem.Dispose();
            }

            return nrFiles;
        }

    }
}
