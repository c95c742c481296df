/*
 * Triangulates a polygon contour by ear clipping. Points are converted through decimal to exact
 * rationals for EarClipperLib, and the flat result list is read three points at a time. Each
 * triple becomes a Triangle whose Indices come from the vertIdx of the contour points that match
 * its corners within tolerance.
 */
using EarClipperLib;
using PeterO.Numbers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry {
    public static class Triangulation {
        public static List<Triangle> TriangulateContour(List<Point3> contour) {
            
            List<Triangle> triangles = new List<Triangle>();
            // The double to decimal conversion throws for NaN, infinity or values outside the
            // decimal range.
            List<Vector3m> contourPoints = contour.Select(p => new Vector3m((ERational)(decimal)p.X, (ERational)(decimal)p.Y, (ERational)(decimal)p.Z)).ToList();

            EarClipping earClip = new EarClipping();
            earClip.SetPoints(contourPoints);
            earClip.Triangulate();
            List<Vector3m> results = earClip.Result;
            // The result is a flat list with three consecutive points per triangle, so its count
            // must be a positive multiple of 3.
            if (results.Count < 3 || results.Count % 3 != 0) {
                throw new InvalidOperationException("The triangulation did not produce a valid number of points.");
            }    // Iterate through the triangulated points in groups of 3
            for (int i = 0; i < results.Count; i += 3) {
                Vector3m p1 = results[i];
                Vector3m p2 = results[i + 1];
                Vector3m p3 = results[i + 2];

                Point3 np1 = new Point3((double)p1.X, (double)p1.Y, (double)p1.Z);
                Point3 np2 = new Point3((double)p2.X, (double)p2.Y, (double)p2.Z);
                Point3 np3 = new Point3((double)p3.X, (double)p3.Y, (double)p3.Z);

                // Matching uses Point3's tolerance Equals. Because of the else-if chain, each
                // contour point can set at most one of the three corners.
                foreach (Point3 p in contour) {
                    if (p.Equals(np1)) np1.vertIdx = p.vertIdx;
                    else if (p.Equals(np2)) np2.vertIdx = p.vertIdx;
                    else if (p.Equals(np3)) np3.vertIdx = p.vertIdx; 
                }

                Triangle result = new Triangle(np1, np2, np3);
                // .Value throws if no contour point matched a corner or if the matching point had
                // no vertIdx.
                result.Indices = new int[] { np1.vertIdx.Value, np2.vertIdx.Value, np3.vertIdx.Value };
                triangles.Add(result); 
            }           
            return triangles;
        }
    }
}
