using System.Collections.Generic;
using Geometry;

using Vector3 = Geometry.Vector3;

namespace BIMModule.Models.CADModels
{
    /// <summary>
    /// The room a beam takes where it lies in a wall: the wall gets an opening of the beam's
    /// footprint, from the beam's bottom to its top.
    /// </summary>
    public class CADBridgingOpening
    {
        private readonly CADBeam _beam;
        private readonly CADWall _wall;

        public CADBridgingOpening(CADBeam beam, CADWall wall)
        {
            _beam = beam;
            _wall = wall;
        }

        public CADOpening CreateOpening()
        {
            Point3 start = _beam.StartPoint, end = _beam.EndPoint;
            // A vertical beam has no direction in plan: its footprint is a square of its width.
            if (new Vector3(end.X - start.X, end.Y - start.Y, 0).GetLength() < Utils.Epsilon)
                end = new Point3(start.X + _beam.Width, start.Y, start.Z);
            var along = new Vector3(end.X - start.X, end.Y - start.Y, 0);
            Vector3 across = Vector3.Cross(along, Vector3.UnitZ).Normalized() * (_beam.Width / 2);

            var contour = new List<Point3>
            {
                new Point3(start.X + across.X, start.Y + across.Y, 0),
                new Point3(end.X + across.X, end.Y + across.Y, 0),
                new Point3(end.X - across.X, end.Y - across.Y, 0),
                new Point3(start.X - across.X, start.Y - across.Y, 0),
            };
            double bottom = System.Math.Min(_beam.StartPoint.Z, _beam.EndPoint.Z) - _beam.Height / 2;
            double top = System.Math.Max(_beam.StartPoint.Z, _beam.EndPoint.Z) + _beam.Height / 2;
            return new CADOpening(contour, top - bottom, bottom, _wall.Stage, CADOpening.EOpeningType.WALL_OPENING, true);
        }
    }
}
