/*
 * Holds a component's cover thickness, height level, project fields and drawing and application
 * metadata, and compares two such records. Compare checks the fields in order and returns at the
 * first difference with the result of MsgBox.ShowFErr. It returns true when every checked field
 * matches.
 */
using MProgUtils;

namespace LandaTro
{
    public class BauteilData {
        public double Thickness;        // cover
        public double HkoteOK;      // in cm
        public string Proj;
        public string ProjNr;
        public string ProjBez;

        public string DwgNr_pxml;
        public string Component_pxml;
        public string DwgAuthor_pxml;
        public string AppName;
        public string AppVer;
        public string AppGuid;

        public bool Compare(BauteilData other, bool difftypes)
        {
            if (Thickness != other.Thickness)
                return MsgBox.ShowFErr("Btdata Thickness difference");
            if (HkoteOK != other.HkoteOK)
                return MsgBox.ShowFErr("Btdata HkoteOk difference");
            if (Proj != other.Proj)
                return MsgBox.ShowFErr("Btdata Proj difference");
            if (ProjNr != other.ProjNr)
                return MsgBox.ShowFErr("Btdata PNr difference");
            if (ProjBez != other.ProjBez)
                return MsgBox.ShowFErr("Btdata BVText (Projbez) difference '{0}' <> '{1}'", ProjBez, other.ProjBez);
            // When the records come from different source types, the _pxml drawing author and
            // drawing number are skipped, but the application name, version and GUID below are
            // still compared.
            if (!difftypes)
            {
                if (DwgAuthor_pxml != other.DwgAuthor_pxml)
                    return MsgBox.ShowFErr("Btdata DwgAuthor difference");
                if (DwgNr_pxml != other.DwgNr_pxml)
                    return MsgBox.ShowFErr("Btdata Nr difference '{0}' vs. '{1}'", DwgNr_pxml, other.DwgNr_pxml);
            }
            if (AppName != other.AppName)
                return MsgBox.ShowFErr("Btdata AppName difference");
            if (AppVer != other.AppVer)
                return MsgBox.ShowFErr("Btdata AppVer difference");
            if (AppGuid != other.AppGuid)
                return MsgBox.ShowFErr("Btdata AppGuid difference");

            return true;
        }
    }
}
