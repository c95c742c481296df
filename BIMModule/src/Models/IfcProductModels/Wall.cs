/*
 * Models an IFC wall as a drawable node that is visible from the start. Its colour comes from the
 * IFC element, or from the default wall colour if none can be read. Its 2D representation is the
 * cross-section of its 3D geometry at a given cutting plane.
 */
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Models.IfcProductModels
{
    public class Wall : DrawableIfcNode
    {
        public Wall(IIfcWall wall) : base(wall)
        {
            Visible = true;
            if (!ReadObjectColor(wall))
                ObjectColor = ObraNexColors.WallColor;
        }

        public override List<IfcProperty> GetProperties()
        {
            List<IfcProperty> properties = base.GetProperties();
            InsertElementClassAndIfcType(properties, "Wall");
            return properties;
        }

        public override string GetTypeStr()
        {
            return "Wall";
        }

        public override DrawableIfcNode2d Get2dRepresentationAt(CuttingPlane cutPlane)
        {
            DrawableIfcNode2d node2d = new DrawableIfcNode2d(this);
            // The opening-excluded geometry is used when it has any children, and the
            // opening-included geometry is used otherwise; in both cases only the first child is
            // cut.
            var workingModel = mOpeningsExcluded.Children.Any()
                ? mOpeningsExcluded.Children.First()
                : mOpeningsIncluded.Children.First();
            // If the chosen child is not a GeometryModel3D, an empty GeometryModel3D is cut
            // instead.
            node2d.NodeSegments = getModelCrossSection(cutPlane, workingModel as GeometryModel3D ?? new GeometryModel3D());
            return node2d;
        }
    }
}
