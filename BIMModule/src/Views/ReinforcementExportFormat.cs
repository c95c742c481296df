/*
 * The file formats offered for reinforcement export.
 */
namespace BIMModule.Views
{
    public enum ReinforcementExportFormat
    {
        Dxf,
        Ifc
    }
}
