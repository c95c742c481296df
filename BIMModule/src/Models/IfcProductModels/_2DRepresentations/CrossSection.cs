using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using BIMModule.Types;
using netDxf;
using netDxf.Tables;

using Vector3 = Geometry.Vector3;

namespace BIMModule.Models.IfcProductModels._2DRepresentations
{
    /// <summary>
    /// The section of a building by a cutting plane: the 2D representations of the nodes the
    /// plane crosses, each with its openings, and the translation and scaling that fit them into
    /// a canvas (canvas point = (point + Translation) * Scaling).
    /// </summary>
    public class CrossSection
    {
        // Room left around the section on the canvas, and between sections in one DXF.
        private const double FitShare = 0.9;
        private const double DxfGap = 1.0;

        public List<DrawableIfcNode2d> Nodes { get; } = new List<DrawableIfcNode2d>();
        public List<DrawableIfcNode2d> Walls { get; } = new List<DrawableIfcNode2d>();
        public List<DrawableIfcNode2d> Slabs { get; } = new List<DrawableIfcNode2d>();
        public List<DrawableIfcNode2d> Columns { get; } = new List<DrawableIfcNode2d>();
        public List<DrawableIfcNode2d> Openings { get; } = new List<DrawableIfcNode2d>();
        public Vector3 Translation { get; } = Vector3.NullVec;
        public double Scaling { get; } = 1;

        public CrossSection(Building building, CuttingPlane cutPlane, double canvasWidth, double canvasHeight)
        {
            Plane plane = cutPlane.Face.Plane;
            foreach (DrawableIfcNode node in building.GetAllIntersectingNodes(plane))
            {
                // Openings are cut together with the node they void.
                if (node is Opening) continue;
                DrawableIfcNode2d node2d = node.Get2dRepresentationAt(cutPlane);
                node2d.Openings = node.Openings?.Where(o => o.hasInterSectionOnPlane(plane)).Select(o => (DrawableIfcNode2d)o.Get2dRepresentationAt(cutPlane)).ToList();
                Nodes.Add(node2d);
                if (node is Wall) Walls.Add(node2d);
                else if (node is Slab) Slabs.Add(node2d);
                else if (node is Column) Columns.Add(node2d);
                if (node2d.Openings != null) Openings.AddRange(node2d.Openings);
            }

            if (!Validate()) return;
            Bounds2D bounds = GetBounds();
            Scaling = FitShare * Math.Min(canvasWidth / Math.Max(bounds.GetWidth(), Utils.Epsilon), canvasHeight / Math.Max(bounds.GetHeight(), Utils.Epsilon));
            Translation = new Vector3(-bounds.Xmin + (canvasWidth / Scaling - bounds.GetWidth()) / 2,
                -bounds.Ymin + (canvasHeight / Scaling - bounds.GetHeight()) / 2, 0);
        }

        /// <summary>False when the plane cuts nothing that can be drawn.</summary>
        public bool Validate()
        {
            return Nodes.Any(n => n.NodeSegments != null && n.NodeSegments.Count > 0);
        }

        private Bounds2D GetBounds()
        {
            return Bounds2D.Union(Nodes.Concat(Openings).Where(n => n.NodeSegments != null && n.NodeSegments.Count > 0).Select(n => n.Bounds).ToList());
        }

        /// <summary>
        /// Adds the walls, slabs, columns and openings on their layers, to the right of what the
        /// document already holds, so that several sections lie side by side.
        /// </summary>
        public void ToDxf(DxfDocument doc)
        {
            Bounds2D bounds = GetBounds();
            var existing = doc.Entities.Polylines2D.SelectMany(p => p.Vertexes).ToList();
            double shift = existing.Count == 0 ? 0 : existing.Max(v => v.Position.X) + DxfGap - bounds.Xmin;
            var move = new Vector3(shift, 0, 0);
            foreach (var (layer, nodes) in new[] { ("Walls", Walls), ("Slabs", Slabs), ("Columns", Columns), ("Openings", Openings) })
            {
                var dxfLayer = new Layer(layer);
                foreach (var node in nodes.Where(n => n.NodeSegments != null && n.NodeSegments.Count > 0))
                {
                    var moved = node.Clone();
                    moved.Translate(move);
                    doc.Entities.Add(moved.ToDxf(dxfLayer));
                }
            }
        }
    }
}
