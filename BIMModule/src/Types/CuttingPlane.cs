/*
 * Wraps a Face3D as a coloured, semi-transparent cutting plane whose WPF GeometryModel3D is used
 * for display and for equality. FromPointAndNormal clones the bounds-cube face that matches a
 * normal, sets the plane through the point, applies the default colour and nudges the plane along
 * its normal. MoveAlongNormal shifts the plane constant and the face's transforms together. Colour
 * changes go through the Color property, which rebuilds the material whenever geometry exists.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BIMModule.Helpers;
using Geometry;

namespace BIMModule.Types;

public class CuttingPlane
{
	public static readonly Color CuttingPlaneDefaultColor = Color.FromArgb(50, 0, 50, byte.MaxValue);

	public static readonly double GlobalOffset = 4.0;

	private Color _color = CuttingPlaneDefaultColor;

	public Face3D? Face { get; set; }

	public string? Name { get; set; }

	public Color Color
	{
		get
		{
			return _color;
		}
		set
		{
			_color = value;
			if (Face.Geometry != null)
			{
				Face.Geometry.Material = new DiffuseMaterial(new SolidColorBrush(_color));
			}
		}
	}

	/// <summary>
	/// Reading the geometry has a side effect: when the face has none yet, a new empty
	/// GeometryModel3D is created and stored on the face, and that same instance is returned on
	/// later calls.
	/// </summary>
	public static implicit operator GeometryModel3D(CuttingPlane cutPlane)
	{
		return cutPlane.Face.Geometry ?? (cutPlane.Face.Geometry = new GeometryModel3D());
	}

	/// <summary>
	/// A CuttingPlane argument is first turned into its GeometryModel3D, so a plane compares equal
	/// to its own model or to another wrapper of that model, with the comparison left to
	/// GeometryModel3D.Equals.
	/// </summary>
	public override bool Equals(object? obj)
	{
		if (obj is CuttingPlane plane)
			obj = (GeometryModel3D)plane;
		if (!(obj is GeometryModel3D other))
		{
			return false;
		}
		return ((GeometryModel3D)this).Equals(other);
	}

	public override int GetHashCode()
	{
		return (Face.Geometry ?? new GeometryModel3D()).GetHashCode();
	}

	public CuttingPlane()
	{
	}

	public static CuttingPlane FromPointAndNormal(Point3 point, Vector3 normal)
	{
		CuttingPlane cuttingPlane = new CuttingPlane();
		Face3D face3D = ViewModels.ViewModelLocator.CuttingPlanesViewModel.GetMatchingBoundsCubeFace(normal).Clone();
		cuttingPlane.Name = "Cutting Plane";
		cuttingPlane.Face = face3D;
		cuttingPlane.Face.Plane = Plane.FromPointAndNormal(point, normal);
		cuttingPlane.Color = CuttingPlaneDefaultColor;
		cuttingPlane.MoveAlongNormal(0.0001);
		return cuttingPlane;
	}

	public void MoveAlongNormal(double d)
	{
		// The normal is normalised first, so d is a distance: with normal (0,0,5) and d = 2 the
		// translation is (0,0,2) and Plane.D grows by 2. Each call appends another transform group
		// to the face.
		Vector3 vector = Face.Plane.Normal.Normalized();
		vector.X *= d;
		vector.Y *= d;
		vector.Z *= d;
		Face.Plane.D += d;
		Transform3DGroup transform3DGroup = new Transform3DGroup();
		transform3DGroup.Children.Add(new TranslateTransform3D(GeometryProxy.Vector3ToVector3D(vector)));
		Face.AddTransform(transform3DGroup);
	}

	public void ResetColor()
	{
		Face.Geometry.Material = new DiffuseMaterial(new SolidColorBrush(Color));
	}

	public void Highlight()
	{
		// Only the alpha changes, to 160. Because this writes through the Color setter, the
		// highlighted colour becomes the stored one, and a later ResetColor reapplies it.
		Color = Color.FromArgb(160, _color.R, _color.G, _color.B);
	}

	private static Transform3D TranslateToMatchRayHitPoint(Point3 rayCastPointHit, Vector3 cuttingPlaneNormal, Point3 cuttingPlanePoint)
	{
		Vector3 normal = cuttingPlaneNormal.Normalized();
		// planeConstant is −n·p, distance the signed distance of the hit point from the plane. The
		// returned translation moves the plane by that distance along n.
		double planeConstant = -(normal.X * cuttingPlanePoint.X + normal.Y * cuttingPlanePoint.Y + normal.Z * cuttingPlanePoint.Z);
		// Example: normal (0,0,1), plane point (0,0,2) and hit (5,5,7) give planeConstant −2,
		// distance 5 and offset (0,0,5).
		double distance = Vector3.Dot(normal, new Vector3(rayCastPointHit.X, rayCastPointHit.Y, rayCastPointHit.Z)) + planeConstant;
		Vector3D offset = GeometryProxy.Vector3ToVector3D(normal) * distance;
		return new TranslateTransform3D
		{
			OffsetX = offset.X,
			OffsetY = offset.Y,
			OffsetZ = offset.Z
		};
	}

	private static Transform3D RotateToMatchVector(Vector3 v1, Vector3 v2)
	{
		Vector3 from = v1.Normalized();
		Vector3 to = v2.Normalized();
		Vector3 axis = Vector3.Cross(to, from);
		// Parallel or opposite vectors give a zero cross product, so identity is returned.
		// Otherwise the angle from the dot product is converted to degrees for
		// AxisAngleRotation3D.
		if (axis.GetLength() == 0.0)
		{
			return Transform3D.Identity;
		}
		double radians = Math.Acos(Vector3.Dot(to, from));
		double degrees = radians * (180.0 / Math.PI);
		return new RotateTransform3D(new AxisAngleRotation3D(GeometryProxy.Vector3ToVector3D(axis), degrees));
	}
}
