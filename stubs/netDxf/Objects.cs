// Replacement for the netDxf library, which no registry here serves: the members that this
// project calls, written for it. Entities, tables and extended data (XDATA).
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.Collections;
using netDxf.Tables;

namespace netDxf {
    public enum XDataCode {
        String = 1000,
        Handle = 1005,
        RealX = 1011,
        RealY = 1021,
        RealZ = 1031,
        Real = 1040,
        Int16 = 1070,
        Int32 = 1071,
    }

    public class XDataRecord {
        /// <summary>The DXF group code (an XDataCode value).</summary>
        public int Code { get; }
        public object Value { get; }

        public XDataRecord(XDataCode code, object value) {
            Code = (int)code;
            Value = value;
        }
    }

    /// <summary>The extended data of one registered application.</summary>
    public class XData {
        public ApplicationRegistry ApplicationRegistry { get; }
        public List<XDataRecord> XDataRecord { get; } = new List<XDataRecord>();

        public XData(ApplicationRegistry appReg) {
            ApplicationRegistry = appReg;
        }
    }

    public class DxfObject {
        public string Handle { get; set; }
        public XDataDictionary XData { get; } = new XDataDictionary();
    }

    public struct Vector2 {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2(double x, double y) {
            X = x; Y = y;
        }
    }
}

namespace netDxf.Tables {
    public class ApplicationRegistry {
        public string Name { get; }

        public ApplicationRegistry(string name) {
            Name = name;
        }
    }

    public class Layer {
        public string Name { get; }

        public Layer(string name) {
            Name = name;
        }
    }
}

namespace netDxf.Collections {
    /// <summary>XData by application name.</summary>
    public class XDataDictionary : Dictionary<string, XData> {
        public void Add(XData item) {
            this[item.ApplicationRegistry.Name] = item;
        }
    }

    public class DrawingEntities {
        readonly DxfDocument owner;
        readonly List<Entities.EntityObject> all = new List<Entities.EntityObject>();

        internal DrawingEntities(DxfDocument owner) {
            this.owner = owner;
        }

        internal IEnumerable<Entities.EntityObject> All => all;

        public IEnumerable<Entities.Line> Lines => all.OfType<Entities.Line>();
        public IEnumerable<Entities.Circle> Circles => all.OfType<Entities.Circle>();
        public IEnumerable<Entities.Polyline2D> Polylines2D => all.OfType<Entities.Polyline2D>();
        public IEnumerable<Entities.Polyline3D> Polylines3D => all.OfType<Entities.Polyline3D>();

        /// <summary>Adds the entity, giving it a handle when it has none.</summary>
        public void Add(Entities.EntityObject entity) {
            if (string.IsNullOrEmpty(entity.Handle)) entity.Handle = owner.NextHandle();
            all.Add(entity);
        }
    }
}

namespace netDxf.Entities {
    public abstract class EntityObject : DxfObject {
        public Layer Layer { get; set; } = new Layer("0");

        public abstract void TransformBy(Matrix4 transformation);

        /// <summary>M times the point (x, y, z, 1), divided by the resulting w.</summary>
        protected static Vector3 Transform(Matrix4 m, Vector3 p) {
            double w = m.M41 * p.X + m.M42 * p.Y + m.M43 * p.Z + m.M44;
            if (w == 0) w = 1;
            return new Vector3((m.M11 * p.X + m.M12 * p.Y + m.M13 * p.Z + m.M14) / w,
                               (m.M21 * p.X + m.M22 * p.Y + m.M23 * p.Z + m.M24) / w,
                               (m.M31 * p.X + m.M32 * p.Y + m.M33 * p.Z + m.M34) / w);
        }
    }

    public class Line : EntityObject {
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }

        public Line() { }

        public Line(Vector3 start, Vector3 end) {
            StartPoint = start;
            EndPoint = end;
        }

        public override void TransformBy(Matrix4 transformation) {
            StartPoint = Transform(transformation, StartPoint);
            EndPoint = Transform(transformation, EndPoint);
        }
    }

    public class Circle : EntityObject {
        public Vector3 Center { get; set; }
        public double Radius { get; set; }

        /// <summary>
        /// Only the centre is moved and Radius stays as it is under any scaling matrix, whereas
        /// netDxf's Circle also scales the radius when transformed.
        /// </summary>
        public override void TransformBy(Matrix4 transformation) {
            Center = Transform(transformation, Center);
        }
    }

    public class Polyline2DVertex {
        public Vector2 Position { get; set; }
        /// <summary>Tangent of a quarter of the arc's angle to the next vertex; 0 for a straight segment.</summary>
        public double Bulge { get; set; }

        public Polyline2DVertex(Vector2 position, double bulge = 0) {
            Position = position;
            Bulge = bulge;
        }
    }

    /// <summary>A polyline in the XY plane (LWPOLYLINE).</summary>
    public class Polyline2D : EntityObject {
        public List<Polyline2DVertex> Vertexes { get; } = new List<Polyline2DVertex>();
        public bool IsClosed { get; set; }

        /// <summary>
        /// The vertexes with each arc segment replaced by precision straight pieces.
        /// </summary>
        public List<Vector2> PolygonalVertexes(int precision) {
            var points = new List<Vector2>();
            int count = Vertexes.Count;
            for (int i = 0; i < count; i++) {
                Polyline2DVertex v = Vertexes[i];
                points.Add(v.Position);
                bool last = i == count - 1;
                if (v.Bulge == 0 || last && !IsClosed) continue;
                Vector2 a = v.Position, b = Vertexes[(i + 1) % count].Position;
                double angle = 4 * Math.Atan(v.Bulge);
                double chord = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                double radius = chord / (2 * Math.Sin(angle / 2));
                // The centre lies on the chord's perpendicular, to the left for a positive bulge.
                double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2;
                double h = radius * Math.Cos(angle / 2);
                double cx = mx - h * (b.Y - a.Y) / chord, cy = my + h * (b.X - a.X) / chord;
                double start = Math.Atan2(a.Y - cy, a.X - cx);
                double r = Math.Abs(radius);
                for (int k = 1; k < precision; k++) {
                    double t = start + angle * k / precision;
                    points.Add(new Vector2(cx + r * Math.Cos(t), cy + r * Math.Sin(t)));
                }
            }
            return points;
        }

        public override void TransformBy(Matrix4 transformation) {
            foreach (Polyline2DVertex v in Vertexes) {
                Vector3 p = Transform(transformation, new Vector3(v.Position.X, v.Position.Y, 0));
                v.Position = new Vector2(p.X, p.Y);
            }
        }
    }

    public class Polyline3D : EntityObject {
        public List<Vector3> Vertexes { get; } = new List<Vector3>();

        public override void TransformBy(Matrix4 transformation) {
            for (int i = 0; i < Vertexes.Count; i++) Vertexes[i] = Transform(transformation, Vertexes[i]);
        }
    }
}
