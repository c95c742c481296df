/*
 * Wraps an IFC building element proxy as a visible drawable node colored from its IFC object.
 */
using BIMModule.Types;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Models.IfcProductModels
{
    public class BuildingElementProxy : DrawableIfcNode
    {
        public BuildingElementProxy(IIfcBuildingElementProxy buildingElementProxy) : base(buildingElementProxy)
        {
            Visible = true;
            ReadObjectColor(buildingElementProxy);
        }
    }
}
