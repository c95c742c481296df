/*
 * The IFC authoring application, which selects how rebars are built.
 */
namespace BIMModule
{
    public enum IfcCreatorApp
    {
        Unknown,
        Tekla,
        ArchiCAD,
        Revit,
        Exporter
    }
}
