using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Geometry;
using netDxf.Entities;
using netDxf.Tables;

namespace BIMModule.Models.IfcProductModels._2DRepresentations
{
    /// <summary>
    /// A node cut by a cutting plane: its outline as segments in the plane's 2D coordinates, with
    /// the cuts of its openings at the same plane.
    /// </summary>
    public class DrawableIfcNode2d
    {
        public DrawableIfcNode Parent { get; }
        public string Name => Parent.Name;
        public List<Segment> NodeSegments { get; set; }
        public List<DrawableIfcNode2d> Openings { get; set; }

        public DrawableIfcNode2d(DrawableIfcNode parent)
        {
            Parent = parent;
        }

        /// <summary>The rectangle around the segments.</summary>
        public Bounds2D Bounds
        {
            get
            {
                var bounds = new Bounds2D();
                foreach (Point3 p in (NodeSegments ?? new List<Segment>()).SelectMany(s => new[] { s.P1, s.P2 }))
                {
                    if (p.X < bounds.Xmin) bounds.Xmin = p.X;
                    if (p.X > bounds.Xmax) bounds.Xmax = p.X;
                    if (p.Y < bounds.Ymin) bounds.Ymin = p.Y;
                    if (p.Y > bounds.Ymax) bounds.Ymax = p.Y;
                }
                return bounds;
            }
        }

        public DrawableIfcNode2d Clone()
        {
            return new DrawableIfcNode2d(Parent)
            {
                NodeSegments = NodeSegments?.Select(s => s.Clone()).ToList(),
                Openings = Openings?.Select(o => o.Clone()).ToList()
            };
        }

        public void ScaleBy(double factor)
        {
            NodeSegments?.ForEach(s => s.ScaleBy(factor));
            Openings?.ForEach(o => o.ScaleBy(factor));
        }

        public void Translate(Vector3 translation)
        {
            NodeSegments?.ForEach(s => s.Translate(translation));
            Openings?.ForEach(o => o.Translate(translation));
        }

        /// <summary>
        /// One canvas polyline per segment, at (point + translation) * scaling, tagged with this
        /// node.
        /// </summary>
        public List<Polyline> ToPolyline(Color color, Vector3 translation, double scaling)
        {
            var brush = new SolidColorBrush(color);
            return (NodeSegments ?? new List<Segment>()).Select(s => new Polyline
            {
                Points = new PointCollection
                {
                    new System.Windows.Point((s.P1.X + translation.X) * scaling, (s.P1.Y + translation.Y) * scaling),
                    new System.Windows.Point((s.P2.X + translation.X) * scaling, (s.P2.Y + translation.Y) * scaling)
                },
                Stroke = brush,
                StrokeThickness = 1,
                Tag = this
            }).ToList();
        }

        /// <summary>The outline as one closed 2D polyline on the layer, its segments chained.</summary>
        public EntityObject ToDxf(Layer layer)
        {
            var polyline = new Polyline2D { Layer = layer, IsClosed = true };
            foreach (Segment s in Utils.SortSegments(NodeSegments) ?? new List<Segment>())
                polyline.Vertexes.Add(new Polyline2DVertex(new netDxf.Vector2(s.P1.X, s.P1.Y)));
            return polyline;
        }

        /// <summary>A tree item for the node, with its openings below it.</summary>
        public TreeViewItem ToTreeView()
        {
            var item = new TreeViewItem { Header = Parent.GetTypeStr() + ": " + Name, Tag = this };
            foreach (var opening in Openings ?? new List<DrawableIfcNode2d>())
                item.Items.Add(opening.ToTreeView());
            return item;
        }
    }
}
