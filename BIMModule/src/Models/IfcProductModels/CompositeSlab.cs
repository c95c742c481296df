/*
 * Models a slab built from child slabs while still reporting itself as a plain "Slab". Its tree
 * view nests each child's tree view under the item built by the base class. Its bounds come only
 * from the children: each child recalculates its own bounds, and the results are merged with
 * Bounds3D.Union.
 */
using Geometry;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.ModelGeometry.Scene;

namespace BIMModule.Models.IfcProductModels
{
    public class CompositeSlab : Slab
    {
        /// <summary>
        /// Holds the list passed to the constructor, not a copy, so later changes to the caller's
        /// list also change this slab.
        /// </summary>
        public List<Slab> Children;

        public CompositeSlab(IIfcSlab slab, List<Slab> children) : base(slab)
        {
            Children = children;
        }

        public override string GetTypeStr()
        {
            return "Slab";
        }

        public override TreeViewItem ToTreeView()
        {
            TreeViewItem tItem = base.ToTreeView();
            foreach (var item in Children)
            {
                tItem.Items.Add(item.ToTreeView());
            }
            return tItem;
        }

        public override void CalculateBounds()
        {
            List<Bounds3D> boundsList = new List<Bounds3D>();
            foreach (var item in Children)
            {
                // Each child is recalculated before its Bounds is read, so the union works on
                // fresh child boxes.
                item.CalculateBounds();
                boundsList.Add(item.Bounds);
            }
            Bounds = Bounds3D.Union(boundsList);
        }
    }
}
