using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BIMModule.Helpers;
using Geometry;

namespace BIMModule.Types;

/// <summary>
/// Plane that slices the 3D view. It wraps a Face3D whose Geometry is the model shown in the scene.
/// </summary>
public class CuttingPlane
{
	/// <summary>
	/// The default colour is mostly transparent blue, alpha 50 of 255.
	/// </summary>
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
			// Face must be set before Color is assigned, because the setter reads Face.Geometry.
			if (Face.Geometry != null)
			{
				Face.Geometry.Material = new DiffuseMaterial(new SolidColorBrush(_color));
			}
		}
	}

	public static implicit operator GeometryModel3D(CuttingPlane cutPlane)
	{
		// The conversion creates and stores an empty GeometryModel3D on first use. Equality and
		// hashing therefore follow the geometry instance.
		return cutPlane.Face.Geometry ?? (cutPlane.Face.Geometry = new GeometryModel3D());
	}

	public override bool Equals(object? obj)
	{
		if (obj is CuttingPlane plane)
			obj = (GeometryModel3D)plane;
		if (!(obj is GeometryModel3D other))
		{
			return false;
		}
		// The comparison is against a GeometryModel3D, so a plane equals its own scene model,
		// which helps when looking it up from hit results.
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
		// The face is cloned from the matching bounds-cube face so that moving this plane does not
		// move the shared cube face.
		Face3D face3D = ViewModels.ViewModelLocator.CuttingPlanesViewModel.GetMatchingBoundsCubeFace(normal).Clone();
		cuttingPlane.Name = "Cutting Plane";
		cuttingPlane.Face = face3D;
		cuttingPlane.Face.Plane = Plane.FromPointAndNormal(point, normal);
		cuttingPlane.Color = CuttingPlaneDefaultColor;
		// A tiny shift along the normal, probably to keep the plane off coincident geometry.
		cuttingPlane.MoveAlongNormal(0.0001);
		return cuttingPlane;
	}

	public void MoveAlongNormal(double d)
	{
		// The plane equation and the visual translation move together, so they stay consistent.
		// The offset d is in world units along the unit normal.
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
		Material material = new DiffuseMaterial(new SolidColorBrush(Color));
		Face.Geometry.Material = material;
	}

	public void Highlight()
	{
		// Highlighting keeps the RGB values and raises alpha to 160, for example (50, 0, 50, 255)
		// becomes (160, 0, 50, 255). ResetColor alone does not undo this, because Color now holds
		// the highlighted value.
		Color color = Color.FromArgb(160, _color.R, _color.G, _color.B);
		Color = color;
	}

	private static Transform3D TranslateToMatchRayHitPoint(Point3 rayCastPointHit, Vector3 cuttingPlaneNormal, Point3 cuttingPlanePoint)
	{
		Vector3 vector = cuttingPlaneNormal.Normalized();
		// num is the plane constant −n·p. num2 is the signed distance of the hit point from the
		// plane. The returned translation moves the plane by that distance along n.
		double num = 0.0 - (vector.X * cuttingPlanePoint.X + vector.Y * cuttingPlanePoint.Y + vector.Z * cuttingPlanePoint.Z);
		double num2 = Vector3.Dot(vector, new Vector3(rayCastPointHit.X, rayCastPointHit.Y, rayCastPointHit.Z)) + num;
		Vector3D val = GeometryProxy.Vector3ToVector3D(vector) * num2;
		TranslateTransform3D val2 = new TranslateTransform3D
		{
			OffsetX = val.X,
			OffsetY = val.Y,
			OffsetZ = val.Z
		};
		return val2;
	}

	private static Transform3D RotateToMatchVector(Vector3 v1, Vector3 v2)
	{
		Vector3 vector = v1.Normalized();
		Vector3 vector2 = v2.Normalized();
		Vector3 vector3 = Vector3.Cross(vector2, vector);
		// For parallel or opposite vectors the cross product is zero, so the identity is returned.
		// Opposite vectors therefore are not rotated.
		if (vector3.GetLength() == 0.0)
		{
			return Transform3D.Identity;
		}
		// Acos gives radians; AxisAngleRotation3D takes degrees.
		double num = Math.Acos(Vector3.Dot(vector2, vector));
		double num2 = num * (180.0 / Math.PI);
		AxisAngleRotation3D val = new AxisAngleRotation3D(GeometryProxy.Vector3ToVector3D(vector3), num2);
		RotateTransform3D val2 = new RotateTransform3D(val);
		return val2;
	}
}
