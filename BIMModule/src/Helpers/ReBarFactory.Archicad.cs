using BIMModule.Models.IfcProductModels;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Helpers
{
    internal static partial class ReBarFactory
    {
        /// <summary>
        /// ArchiCAD writes each bar as an IfcReinforcingBar whose shape is a mapped item of a
        /// representation map that all bars of the same shape share. Bars of one map become one
        /// ReBar: the first supplies the geometry, every other one adds its entity label to
        /// MappingIds and the offset of its mapping origin from the first. Bars that are not
        /// mapped give one ReBar each.
        /// </summary>
        private static List<ReBar> CreateReBarsArchicad(List<IIfcReinforcingBar> reBarLst)
        {
            List<ReBar> returnValue = new List<ReBar>();
            foreach (var group in reBarLst.GroupBy(b => FirstMappedItem(b)?.MappingSource.EntityLabel ?? -b.EntityLabel))
            {
                var bars = group.ToList();
                var newReBar = new ReBar(bars[0]);
                IIfcMappedItem first = FirstMappedItem(bars[0]);
                if (first != null && bars.Count > 1)
                {
                    newReBar.OffsetVectors = new List<Vector3>();
                    for (int i = 1; i < bars.Count; i++)
                    {
                        newReBar.MappingIds.Add(bars[i].EntityLabel);
                        newReBar.OffsetVectors.Add(MappingOrigin(FirstMappedItem(bars[i])) - MappingOrigin(first));
                    }
                }
                returnValue.Add(newReBar);
            }
            return returnValue;
        }

        private static IIfcMappedItem FirstMappedItem(IIfcReinforcingBar reBar)
        {
            if (reBar.Representation?.Representations == null || reBar.Representation.Representations.Count == 0)
                return null;
            if (reBar.Representation.Representations[0] is not IIfcShapeRepresentation shapeRep || shapeRep.Items.Count == 0)
                return null;
            return shapeRep.Items[0] as IIfcMappedItem;
        }

        private static Vector3 MappingOrigin(IIfcMappedItem item)
        {
            var origin = item.MappingTarget.LocalOrigin;
            return new Vector3(origin.X, origin.Y, origin.Z);
        }
    }
}
