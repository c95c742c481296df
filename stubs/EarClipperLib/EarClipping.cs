// Replacement for the EarClipperLib library, which no registry here serves: the members that
// Geometry calls, written for this project. Ear clipping of one simple planar polygon in exact
// ERational arithmetic; the polygon may lie in any plane and run either way round.
using System;
using System.Collections.Generic;
using PeterO.Numbers;

namespace EarClipperLib {
    public class Vector3m {
        public ERational X;
        public ERational Y;
        public ERational Z;

        public Vector3m(ERational x, ERational y, ERational z) {
            X = x; Y = y; Z = z;
        }

        internal Vector3m Minus(Vector3m o) => new Vector3m(X - o.X, Y - o.Y, Z - o.Z);
        internal Vector3m Cross(Vector3m o) => new Vector3m(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        internal ERational Dot(Vector3m o) => X * o.X + Y * o.Y + Z * o.Z;
    }

    public class EarClipping {
        private List<Vector3m> _points = new List<Vector3m>();
        /// <summary>Three corners per triangle, after Triangulate.</summary>
        public List<Vector3m> Result = new List<Vector3m>();

        public void SetPoints(List<Vector3m> points) {
            _points = new List<Vector3m>(points);
            // A closing point equal to the first one is not a corner of its own.
            if (_points.Count > 1 && Same(_points[0], _points[_points.Count - 1])) _points.RemoveAt(_points.Count - 1);
        }

        public void Triangulate() {
            Result = new List<Vector3m>();
            var poly = new List<Vector3m>(_points);
            if (poly.Count < 3) throw new ArgumentException("A polygon needs at least three points.");
            // Newell's normal: its direction gives the plane and the winding at once.
            var normal = new Vector3m(ERational.Zero, ERational.Zero, ERational.Zero);
            for (int i = 0; i < poly.Count; i++) {
                Vector3m a = poly[i], b = poly[(i + 1) % poly.Count];
                normal = new Vector3m(normal.X + (a.Y - b.Y) * (a.Z + b.Z), normal.Y + (a.Z - b.Z) * (a.X + b.X), normal.Z + (a.X - b.X) * (a.Y + b.Y));
            }
            if (normal.Dot(normal).IsZero) throw new ArgumentException("The polygon has no area.");

            while (poly.Count > 3) {
                int ear = -1;
                for (int i = 0; i < poly.Count && ear < 0; i++) {
                    if (IsEar(poly, i, normal)) ear = i;
                }
                if (ear < 0) throw new InvalidOperationException("No ear found: the polygon is not simple.");
                AddTriangle(poly, ear);
                poly.RemoveAt(ear);
            }
            AddTriangle(poly, 1);
        }

        private void AddTriangle(List<Vector3m> poly, int i) {
            Result.Add(poly[(i + poly.Count - 1) % poly.Count]);
            Result.Add(poly[i]);
            Result.Add(poly[(i + 1) % poly.Count]);
        }

        private static bool IsEar(List<Vector3m> poly, int i, Vector3m normal) {
            Vector3m a = poly[(i + poly.Count - 1) % poly.Count], b = poly[i], c = poly[(i + 1) % poly.Count];
            if (b.Minus(a).Cross(c.Minus(b)).Dot(normal).Sign <= 0) return false;
            foreach (Vector3m p in poly) {
                if (p == a || p == b || p == c || Same(p, a) || Same(p, b) || Same(p, c)) continue;
                if (Side(a, b, p, normal) >= 0 && Side(b, c, p, normal) >= 0 && Side(c, a, p, normal) >= 0) return false;
            }
            return true;
        }

        private static int Side(Vector3m from, Vector3m to, Vector3m p, Vector3m normal) =>
            to.Minus(from).Cross(p.Minus(from)).Dot(normal).Sign;

        private static bool Same(Vector3m a, Vector3m b) => a.X.CompareTo(b.X) == 0 && a.Y.CompareTo(b.Y) == 0 && a.Z.CompareTo(b.Z) == 0;
    }
}
