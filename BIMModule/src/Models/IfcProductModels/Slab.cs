/*
 * Models an IFC slab as a drawable node that is visible from the start. Its properties are the
 * base list, tagged with "Slab" as the element class and IFC type.
 */
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using Geometry;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Models.IfcProductModels
{
    public class Slab: DrawableIfcNode
    {
        public Slab(IIfcSlab slab) : base(slab)
        {
            Visible = true;
            // The default slab colour is used only when no colour could be read from the IFC
            // element.
            if (!ReadObjectColor(slab))
                ObjectColor = ObraNexColors.SlabColor;
        }

        public override List<IfcProperty> GetProperties()
        {
            List<IfcProperty> properties = base.GetProperties();
            InsertElementClassAndIfcType(properties, "Slab");
            return properties;
        }

        public override string GetTypeStr()
        {
            return "Slab";
        }
    }
}
