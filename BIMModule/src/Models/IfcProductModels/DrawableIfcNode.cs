/*
 * Turns an IFC product's shape instances into frozen WPF 3D model groups, then derives bounds,
 * centre axes, sharp-edge points and planar cross sections from them. All nodes share one static
 * Xbim3DModelContext, which must be set through SetXbim3DModelContext before GenerateGeometry does
 * anything. GetShapes fills Shapes from a lookup keyed by product label. GenerateGeometry then
 * builds meshes, splits them into openings-included and openings-excluded groups, picks one to
 * display and calls CalculateBounds. Selection and hover handlers replace the displayed group with
 * a recoloured deep copy, and edges are computed lazily under a lock and discarded whenever
 * geometry moves or changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using BIMModule.ViewModels.TreeItem;
using Geometry;
using HelixToolkit.Wpf;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;
using Xbim.ModelGeometry.Scene;
using Int32Collection = System.Windows.Media.Int32Collection;
using Plane = Geometry.Plane;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using ShapeInstance = Xbim.Common.Geometry.XbimShapeInstance;

namespace BIMModule.Models.IfcProductModels
{
    public class DrawableIfcNode : IfcNode
    {
        #region Fields

        /// <summary>
        /// Fallback colour. It starts as the default colour, can be overwritten by label-based
        /// style resolution, and is returned when neither the shape style nor the product label
        /// yields a colour.
        /// </summary>
        public ObraNexMaterialColor ObjectColor;
        
        /// <summary>
        /// Grown by CalculateBounds from the vertices of mOpeningsIncluded, shifted by
        /// TranslateScene, and read by GetBoundProperty and GetGeometricCenterPoint.
        /// </summary>
        public Bounds3D Bounds = new();
        
        /// <summary>
        /// Filled by GetShapes. Only the OpeningsAndAdditionsIncluded and
        /// OpeningsAndAdditionsExcluded representation types become meshes in GenerateGeometry.
        /// </summary>
        public List<ShapeInstance> Shapes;
        /// <summary>
        /// Null after construction; ToTreeView adds an Openings container only when this list has
        /// been assigned.
        /// </summary>
        public List<Opening> Openings;

        /// <summary>
        /// Every mesh built by CreateMeshFromShape. Its count supplies the numeric suffix of new
        /// mesh ids, ResolveMeshDisplayColor searches it by id, and TranslateScene remaps its
        /// WpfModel references.
        /// </summary>
        private List<ObraNexMeshGeometry3D> _generatedModels;

        /// <summary>
        /// Backing field of mDisplayed; CalculateEdges reads it directly.
        /// </summary>
        private Model3DGroup _displayedModels;
        private Model3DGroup _mOpeningsIncluded;
        private Model3DGroup _mOpeningsExcluded;
        public bool OpeningsIncluded;
        /// <summary>
        /// Cached sharp-edge positions of the displayed group. It is guarded by _edgesLock together
        /// with _edgesComputed, and on invalidation it is replaced rather than cleared, so callers
        /// holding the old frozen collection keep a consistent snapshot.
        /// </summary>
        protected Point3DCollection _edges = new();
        private readonly object _edgesLock = new();
        /// <summary>
        /// Read once without the lock as a fast path and again inside the lock before computing.
        /// </summary>
        private bool _edgesComputed;

        /// <summary>
        /// Static and shared by every node; while it is null, GenerateGeometry returns without
        /// touching any state.
        /// </summary>
        protected static Xbim3DModelContext context;

        #endregion

        #region Properties

        /// <summary>
        /// Null until CalculateBounds runs; hasInterSectionOnPlane reports false unless all three
        /// axes exist.
        /// </summary>
        public Segment AxisX;

        public Segment AxisY;

        public Segment AxisZ;

        /// <summary>
        /// Reading triggers lazy computation. The protected setter lets subclasses supply finished
        /// edges: it freezes them and marks them computed, so CalculateEdges is skipped.
        /// </summary>
        public Point3DCollection Edges
        {
            get
            {
                EnsureEdgesComputed();
                return _edges;
            }
            protected set
            {
                _edges = value;
                _edges.Freeze();
                _edgesComputed = true;
            }
        }

        public string Guid;

        /// <summary>
        /// Each of these setters freezes the assigned group, so a group must be completely built
        /// before assignment; children cannot be added afterwards.
        /// </summary>
        public Model3DGroup mDisplayed
        {
            get => _displayedModels;
            set
            {
                _displayedModels = value;
                _displayedModels.Freeze();
            }
        }

        public Model3DGroup mOpeningsIncluded
        {
            get => _mOpeningsIncluded;
            set
            {
                _mOpeningsIncluded = value;
                _mOpeningsIncluded.Freeze();
            }
        }

        public Model3DGroup mOpeningsExcluded
        {
            get => _mOpeningsExcluded;
            set
            {
                _mOpeningsExcluded = value;
                _mOpeningsExcluded.Freeze();
            }
        }

        #endregion


        #region Contructor

        /// <summary>
        /// Constructs a DrawableIfcNode from the given ifc object
        /// </summary>
        /// <param name="ifcObject"></param>
        public DrawableIfcNode(IIfcObject ifcObject) : base(ifcObject)
        {
            // Assigning through the properties means all three groups start as frozen empty groups
            // rather than null.
            _generatedModels = new List<ObraNexMeshGeometry3D>();
            mDisplayed = new Model3DGroup();
            mOpeningsIncluded = new Model3DGroup();
            mOpeningsExcluded = new Model3DGroup();
            _edgesComputed = false;
            Shapes = new List<ShapeInstance>();
            Openings = null;

            AxisX = null;
            AxisY = null;
            AxisZ = null;
            Visible = true;
            OpeningsIncluded = true;
            ObjectColor = ObraNexColors.DefaultColor;
            Guid = ifcObject.GlobalId;
        }
        
        /// <summary>
        /// Overwrites ObjectColor and returns true only when the resolver finds a colour; otherwise
        /// ObjectColor is left unchanged and false is returned.
        /// </summary>
        protected bool ReadObjectColor(IIfcObject ifcObj)
        {
            if (IfcStyleColorResolver.TryGetColorFromProduct(ifcObj, out var color))
            {
                ObjectColor = color;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the stored product label rather than the IFC object; ObjectColor is kept when
        /// nothing resolves.
        /// </summary>
        protected void ApplyResolvedIfcDisplayColor()
        {
            if (IfcStyleColorResolver.TryGetColorFromProductLabel(IfcProductLabel, out ObraNexMaterialColor color))
                ObjectColor = color;
        }

        /// <summary>
        /// Resolves the display color of a shape from its style, falling back to the product color.
        /// </summary>
        protected ObraNexMaterialColor ResolveShapeColor(ShapeInstance shape)
        {
            // Priority is the shape's own style colour, then the product-label colour, then
            // ObjectColor.
            if (shape.HasStyle && IfcStyleColorResolver.TryGetColorFromStyleLabel(shape.StyleLabel, out ObraNexMaterialColor styleColor))
                return styleColor;

            if (IfcStyleColorResolver.TryGetColorFromProductLabel(IfcProductLabel, out ObraNexMaterialColor productColor))
                return productColor;

            return ObjectColor;
        }

        /// <summary>
        /// Creates a mesh for the given shape and registers it as a generated model of this node.
        /// </summary>
        protected ObraNexMeshGeometry3D CreateMeshFromShape(ShapeInstance shape, XbimMatrix3D shapeTransformation, string meshId)
        {
            // Depends on the static context having been set.
            XbimShapeGeometry shapeGeometry = context.ShapeGeometry(shape);
            byte[] shapeData = ((IXbimShapeGeometryData)shapeGeometry).ShapeData;
            ObraNexMaterialColor color = ResolveShapeColor(shape);

            var mesh = new ObraNexMeshGeometry3D(new ObraNexMaterial(color))
            {
                DisplayColor = color,
                ID = meshId
            };

            // Decodes the packed shape data with the instance transformation applied.
            mesh.BeginUpdate();
            mesh.Read(shapeData, shapeTransformation);
            mesh.EndUpdate();

            // The tag lets a hit-tested WPF model be traced back to this node and mesh id.
            // Freezable clones carry locally set values, so copies made by CopyModelsFrom keep the
            // tag, and ResolveMeshDisplayColor relies on that.
            mesh.WpfModel.SetValue(FrameworkElement.TagProperty, new ModelIdentifier(this, meshId));
            _generatedModels.Add(mesh);
            return mesh;
        }

        /// <summary>
        /// Sets the model group to be drawn on the viewport.
        /// </summary>
        /// <param name="displayedModelGroup"></param>
        public void SetDisplayedModel(Model3DGroup displayedModelGroup)
        {
            // Null or empty groups are ignored, so an empty generation result leaves the
            // previously displayed group and its edges in place.
            if (displayedModelGroup == null || displayedModelGroup.Children.Count == 0) return;
            mDisplayed = displayedModelGroup;
            // Edges are derived from the displayed group, so they must be recomputed after it
            // changes.
            InvalidateEdges();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Affects every DrawableIfcNode, because the field is static.
        /// </summary>
        public static void SetXbim3DModelContext(Xbim3DModelContext context)
        {
            DrawableIfcNode.context = context;
        }

        /// <summary>
        /// Only forgets the mesh list; models already placed in groups stay where they are.
        /// </summary>
        protected void ClearGeneratedMeshes()
        {
            _generatedModels.Clear();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether any of the node's axes intersects the given plane.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool hasInterSectionOnPlane(Plane p)
        {
            // Checks X, then Y, then Z, and stops at the first axis whose segment the plane cuts.
            if (AxisX != null && AxisY != null && AxisZ != null)
            {
                Point3 point = p.IntersectSegment(AxisX);

                if (point != null)
                    return true;

                point = p.IntersectSegment(AxisY);
                if (point != null)
                    return true;
                point = p.IntersectSegment(AxisZ);
                if (point != null)
                    return true;
            }

            return false;
        }

        public virtual void GetShapes(IReadOnlyDictionary<int, List<ShapeInstance>> shapesByProduct)
        {
            // Clearing first makes repeated calls replace Shapes rather than append. A label with
            // no entry leaves Shapes empty.
            Shapes.Clear();

            if (shapesByProduct.TryGetValue(IfcProductLabel, out List<ShapeInstance> productShapes))
                Shapes.AddRange(productShapes);
        }

        /// <summary>
        /// Generates/loads 3D visual elements for this node from the Ifc file and stores them in the openings included/excluded model groups.
        /// Some visual elements may have multiple geometries, and multiple visual elements may share the same geometry.
        /// </summary>
        public virtual void GenerateGeometry()
        {
            // Without a context the node keeps its current meshes, groups, colour and bounds.
            if (context == null) return;

            // Clearing first restarts mesh ids at 1 and stops lookups from finding stale meshes.
            // The product colour is resolved before meshes are built so ObjectColor is current as
            // their fallback.
            ClearGeneratedMeshes();
            ApplyResolvedIfcDisplayColor();
            InvalidateEdges();
            var includedGroup = new Model3DGroup();
            var excludedGroup = new Model3DGroup();

            foreach (var shape in Shapes)
            {
                // Every other representation type is skipped.
                bool includeShape = shape.RepresentationType == XbimGeometryRepresentationType.OpeningsAndAdditionsIncluded ||
                                    shape.RepresentationType == XbimGeometryRepresentationType.OpeningsAndAdditionsExcluded;

                if (!includeShape)
                    continue;

                var shapeTransformation = shape.Transformation;
                // The counter runs across both groups. For example, product label 345 with two
                // meshes already built gives "345_3".
                string meshId = $"{IfcProductLabel}_{_generatedModels.Count + 1}";
                var mesh = CreateMeshFromShape(shape, shapeTransformation, meshId);

                if (shape.RepresentationType == XbimGeometryRepresentationType.OpeningsAndAdditionsIncluded)
                    includedGroup.Children.Add((GeometryModel3D)mesh);
                else
                    excludedGroup.Children.Add((GeometryModel3D)mesh);
            }

            // Both groups are complete at this point, so freezing through the setters is now
            // allowed.
            mOpeningsIncluded = FreezeModelGroup(includedGroup);
            mOpeningsExcluded = FreezeModelGroup(excludedGroup);

            // The openings-included group is preferred. If both groups are empty,
            // SetDisplayedModel ignores the empty group and the old display stays.
            if (includedGroup.Children.Count > 0)
                SetDisplayedModel(mOpeningsIncluded);
            else
                SetDisplayedModel(mOpeningsExcluded);

            // Bounds and axes come from the openings-included group only.
            CalculateBounds();
        }

        /// <summary>
        /// Freezes a model group to improve rendering performance and prevent modifications.
        /// </summary>
        protected static Model3DGroup FreezeModelGroup(Model3DGroup group)
        {
            // Empty groups are returned unfrozen.
            if (group.Children.Count > 0)
                group.Freeze();

            return group;
        }

        /// <summary>
        /// Invalidates cached edges. Should be called whenever mesh geometry changes.
        /// </summary>
        protected void InvalidateEdges()
        {
            // A new, unfrozen collection replaces the cache, and the flag forces the next Edges
            // read to recompute.
            lock (_edgesLock)
            {
                _edgesComputed = false;
                _edges = new Point3DCollection();
            }
        }

        /// <summary>
        /// Lazily computes edges on first access to avoid unnecessary computation.
        /// </summary>
        protected void EnsureEdgesComputed()
        {
            // Double-checked locking: the lock is only taken while edges are missing, and the
            // second check stops two threads from both computing.
            if (_edgesComputed) return;

            lock (_edgesLock)
            {
                if (_edgesComputed) return;

                // ReBar nodes get a frozen empty edge set, and sharp-edge detection is skipped for
                // them.
                if (this is ReBar)
                {
                    _edges = new Point3DCollection();
                    _edges.Freeze();
                }
                else
                {
                    CalculateEdges();
                }

                _edgesComputed = true;
            }
        }

        /// <summary>
        /// Gets all triangles of the given geometry.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public List<Triangle> GetTriangles(GeometryModel3D geometry)
        {
            var tList = new List<Triangle>();
            // The cast throws if the model's geometry is not a MeshGeometry3D.
            var mesh = (MeshGeometry3D)geometry.Geometry;

            var triangleMeshPositions = new List<Point3>();
            foreach (var point in mesh.Positions)
            {
                triangleMeshPositions.Add(new Point3(point.X, point.Y, point.Z));
            }

            // Integer division drops leftover indices; for example, 13 indices give 4 triangles.
            var numberOfTriangles = mesh.TriangleIndices.Count / 3;

            for (int i = 0; i < numberOfTriangles; i++)
            {
                tList.Add(getTriangle(triangleMeshPositions, mesh.TriangleIndices, i));
            }

            return tList;
        }

        /// <summary>
        /// Triangle i reads indices 3i, 3i+1 and 3i+2, so i = 2 reads 6, 7 and 8. The third segment
        /// closes the loop from the last vertex back to the first.
        /// </summary>
        private Triangle getTriangle(List<Point3> meshPositions, Int32Collection trinagleIndices, int tIndex)
        {
            var vertex1 = meshPositions[trinagleIndices[tIndex * 3]];
            var vertex2 = meshPositions[trinagleIndices[(tIndex * 3) + 1]];
            var vertex3 = meshPositions[trinagleIndices[(tIndex * 3) + 2]];

            var lines = new Segment[3];
            lines[0] = new Segment(vertex1, vertex2);
            lines[1] = new Segment(vertex2, vertex3);
            lines[2] = new Segment(vertex3, vertex1);

            return new Triangle(lines);
        }

        public virtual DrawableIfcNode2d Get2dRepresentationAt(CuttingPlane cutPlane)
        {
            var node2d = new DrawableIfcNode2d(this);
            List<Segment> segmentList = new();
            // A non-opening node with openings-excluded geometry is cut through that group.
            // Openings, and nodes without excluded geometry, are cut through the included group.
            if (!(this is Opening) && mOpeningsExcluded.Children.Any())
            {
                foreach (GeometryModel3D model in mOpeningsExcluded.Children)
                {
                    segmentList.AddRange(getModelCrossSection(cutPlane, model));
                }
            }
            else
            {
                foreach (GeometryModel3D model in mOpeningsIncluded.Children)
                {
                    segmentList.AddRange(getModelCrossSection(cutPlane, model));
                }
            }

            // Segments from every model are concatenated; duplicates are removed only within a
            // single model.
            node2d.NodeSegments = segmentList;
            return node2d;
        }

        public List<Segment> getModelCrossSection(CuttingPlane cuttingPlane, GeometryModel3D model)
        {
            List<Segment> rmSegList = new();
            var tListNode = GetTriangles(model);
            Point3 planeOrigin = cuttingPlane.Face.Plane.Normal.ToPoint3();
            Vector3 n = cuttingPlane.Face.Plane.Normal.Normalized();
            Vector3 u, v;
            // The helper axis is X unless the normal lies close to X (|n.X| at least 0.9), in
            // which case Y is used, so the cross product does not shrink towards zero. For n =
            // (0,0,1), u = (0,1,0) and v = n×u = (-1,0,0).
            if (Math.Abs(n.X) < 0.9)
                u = Vector3.Cross(n, new Vector3(1.0, 0, 0));
            else
                u = Vector3.Cross(n, new Vector3(0, 1.0, 0));
            u = u.Normalized();
            v = Vector3.Cross(n, u);
            v = v.Normalized();
            foreach (var t in tListNode)
            {
                // Triangles that do not cross the plane yield null and contribute nothing.
                Segment segCrNode = t.IntersectWithPlane(cuttingPlane.Face.Plane);
                if (segCrNode != null)
                {
                    Point3 p1Plane = pointOnPlane(segCrNode.P1);
                    Point3 p2Plane = pointOnPlane(segCrNode.P2);
                    Segment segment2d = new Segment(p1Plane, p2Plane);
                    // Duplicate segments, as Segment's equality decides, are dropped.
                    if (!rmSegList.Contains(segment2d)) rmSegList.Add(segment2d);
                }
            }

            return rmSegList;

            // local method
            Point3 pointOnPlane(Point3 p)
            {
                // Projects onto the u and v axes and returns (-localY, localX). With u = (0,1,0)
                // and v = (-1,0,0), a relative vector (2,3,z) gives localX = 3 and localY = -2, so
                // the result is (2,3,0).
                Vector3 worldVector = p.ToVector3() - planeOrigin.ToVector3();
                double localX = Vector3.Dot(worldVector, u);
                double localY = Vector3.Dot(worldVector, v);
                return new Point3(-localY, localX, 0);
            }
        }

        public override TreeViewItem ToTreeView()
        {
            TreeViewItem treerootgeo = base.ToTreeView();

            // The container's tag follows the pattern container_openings_ followed by the product
            // label. Each child is the opening's own tree view.
            if (Openings != null)
            {
                var openingContainer = new TreeViewItem()
                {
                    Header = "Openings",
                    Tag = "container_openings_" + this.IfcProductLabel.ToString()
                };
                foreach (var el in this.Openings)
                {
                    var item = el.ToTreeView();
                    openingContainer.Items.Add(item);
                }
                
                treerootgeo.Items.Add(openingContainer);
            }

            return treerootgeo;
        }

        /// <summary>
        /// The displayed group is frozen, so recolouring works on a deep copy. A null colour
        /// restores each mesh's own colour. The included and excluded groups keep their original
        /// materials; only mDisplayed is replaced.
        /// </summary>
        protected void ChangeMaterial(ObraNexMaterialColor overrideColor)
        {
            Model3DGroup g = CopyModelsFrom(mDisplayed);

            if (g.Children.Count != 0)
            {
                foreach (GeometryModel3D m in g.Children)
                {
                    ObraNexMaterialColor color = overrideColor ?? ResolveMeshDisplayColor(m);
                    m.Material = new ObraNexMaterial(color);
                }
            }

            // The copy is frozen even when it is empty, so the mDisplayed setter sees an already
            // frozen group.
            g.Freeze();
            mDisplayed = g;
        }

        private ObraNexMaterialColor ResolveMeshDisplayColor(GeometryModel3D model)
        {
            // Searches the generated meshes linearly for the tagged id. It falls back to
            // ObjectColor when a model has no tag or the id is not found.
            if (model.GetValue(FrameworkElement.TagProperty) is ModelIdentifier identifier)
            {
                foreach (ObraNexMeshGeometry3D mesh in _generatedModels)
                {
                    if (mesh.ID == identifier.Id)
                        return mesh.DisplayColor;
                }
            }

            return ObjectColor;
        }

        /// <summary>
        /// Sets default material to diplayed model
        /// </summary>
        /// <returns></returns>
        internal void ResetMaterial()
        {
            // Null makes ChangeMaterial resolve each mesh's own colour instead of applying an
            // override.
            ChangeMaterial(null);
        }

        internal void SetMaterial(ObraNexMaterialColor obraNexColor)
        {
            ChangeMaterial(obraNexColor);
        }

        /// <summary>
        /// runs when the object is selected (Clicked)
        /// </summary>
        public override void HandleSelected()
        {
            ChangeMaterial(ObraNexColors.SelectedColor);
        }

        /// <summary>
        /// Runs when the mouse is over the object
        /// </summary>
        public override void HandleMouseOver()
        {
            ChangeMaterial(ObraNexColors.MouseOverColor);
        }

        /// <summary>
        /// Runs when the object is not selected anymore.
        /// </summary>
        public override void HandleDeselected()
        {
            // resets the color to the default color of the object
            ResetMaterial();
        }

        /// <summary>
        /// Makes a DEEP copy of all models within the model group
        /// </summary>
        /// <param name="mDisplayed"></param>
        /// <returns></returns>
        protected static Model3DGroup CopyModelsFrom(Model3DGroup mDisplayed)
        {
            // Clones are unfrozen and therefore can take new materials. The foreach cast throws if
            // a child is not a GeometryModel3D.
            var model3DGroup = new Model3DGroup();

            foreach (GeometryModel3D m in mDisplayed.Children)
            {
                model3DGroup.Children.Add((Model3D)m.Clone());
            }

            return model3DGroup;
        }

        public virtual void CalculateBounds()
        {
            // Bounds grows from its current values and is never reset here. Each axis runs through
            // the box centre along one direction; for a box with X from 0 to 4, Y from 0 to 2 and
            // Z from 0 to 10, AxisZ runs from (2,1,0) to (2,1,10).
            foreach (GeometryModel3D model in mOpeningsIncluded.Children)
            {
                var mesh = (MeshGeometry3D)model.Geometry;

                foreach (var point in mesh.Positions)
                {
                    if (point.X > Bounds.Xmax)
                        Bounds.Xmax = point.X;
                    else if (point.X < Bounds.Xmin)
                        Bounds.Xmin = point.X;

                    if (point.Y > Bounds.Ymax)
                        Bounds.Ymax = point.Y;
                    else if (point.Y < Bounds.Ymin)
                        Bounds.Ymin = point.Y;

                    if (point.Z > Bounds.Zmax)
                        Bounds.Zmax = point.Z;
                    else if (point.Z < Bounds.Zmin)
                        Bounds.Zmin = point.Z;
                }
            }

            var spCoordinateZ = new Point3(Bounds.Xmin + ((Bounds.Xmax - Bounds.Xmin) / 2),
                Bounds.Ymin + ((Bounds.Ymax - Bounds.Ymin) / 2), Bounds.Zmin);
            var epCoordinateZ = new Point3(spCoordinateZ.X, spCoordinateZ.Y, Bounds.Zmax);
            AxisZ = new Segment(spCoordinateZ, epCoordinateZ);

            var spCoordinateY = new Point3(Bounds.Xmin + ((Bounds.Xmax - Bounds.Xmin) / 2), Bounds.Ymin,
                Bounds.Zmin + ((Bounds.Zmax - Bounds.Zmin) / 2));
            var epCoordinateY = new Point3(spCoordinateY.X, Bounds.Ymax, spCoordinateY.Z);
            AxisY = new Segment(spCoordinateY, epCoordinateY);

            var spCoordinateX = new Point3(Bounds.Xmin, Bounds.Ymin + ((Bounds.Ymax - Bounds.Ymin) / 2),
                Bounds.Zmin + ((Bounds.Zmax - Bounds.Zmin) / 2));
            var epCoordinateX = new Point3(Bounds.Xmax, spCoordinateX.Y, spCoordinateX.Z);
            AxisX = new Segment(spCoordinateX, epCoordinateX);
        }

        public IfcProperty GetBoundProperty()
        {
            // X, Y and Z are the minimum corner. Width, Length and Height are the extents along X,
            // Y and Z, formatted with the current culture.
            var bounds = new IfcProperty(this, "Bounds", "", IfcProperty.PropertySource.AutoGenerated, false);
            bounds.AddChild(new IfcProperty(this, "X", Bounds.Xmin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            bounds.AddChild(new IfcProperty(this, "Y", Bounds.Ymin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            bounds.AddChild(new IfcProperty(this, "Z", Bounds.Zmin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            bounds.AddChild(new IfcProperty(this, "Width", (Bounds.Xmax - Bounds.Xmin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            bounds.AddChild(new IfcProperty(this, "Length", (Bounds.Ymax - Bounds.Ymin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            bounds.AddChild(new IfcProperty(this, "Height", (Bounds.Zmax - Bounds.Zmin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));
            return bounds;
        }

        public List<PropertyTreeItem> GetPropertyTreeItems()
        {
            var result = new List<PropertyTreeItem>();

            // Each property from the base node becomes a tree item with no parent.
            var currentProperties = GetProperties();

            foreach (var ifcProperty in currentProperties)
            {
                result.Add(ifcProperty.ToPropertyTreeItem(null));
            }

            return result;
        }

        public Point3 GetGeometricCenterPoint() => Bounds.GetCenter();

        /// <summary>
        /// Translates the scene by a fixed offset specified in a vector format.
        /// </summary>
        /// <param name="offset">The offset to translate the scene by.</param>
        /// <param name="translatedModels">Optional dictionary mapping original models to their translated versions.</param>
        public virtual void TranslateScene(Vector3 offset, Dictionary<GeometryModel3D, GeometryModel3D> translatedModels = null)
        {
            // Both groups are replaced by translated versions. The display is then reset to a
            // translated group, which drops any selection or hover recolouring; if both groups are
            // empty, mDisplayed stays as it was.
            var offsetVector = new Vector3D(offset.X, offset.Y, offset.Z);

            mOpeningsIncluded = MeshGeometryTranslator.TranslateModelGroup(mOpeningsIncluded, offsetVector, translatedModels);
            mOpeningsExcluded = MeshGeometryTranslator.TranslateModelGroup(mOpeningsExcluded, offsetVector, translatedModels);

            if (mOpeningsIncluded.Children.Count > 0)
                mDisplayed = mOpeningsIncluded;
            else if (mOpeningsExcluded.Children.Count > 0)
                mDisplayed = mOpeningsExcluded;

            if (translatedModels != null)
            {
                // Runs only when a map is supplied. It points each generated mesh at its
                // translated WPF model so later lookups by model match the new scene.
                foreach (ObraNexMeshGeometry3D generatedMesh in _generatedModels)
                {
                    GeometryModel3D source = generatedMesh.WpfModel;
                    if (source != null && translatedModels.TryGetValue(source, out GeometryModel3D translatedModel))
                        generatedMesh.WpfModel = translatedModel;
                }
            }

            // Bounds and axes are shifted by the same offset rather than recalculated. Edges are
            // invalidated because the vertex positions moved.
            Bounds.Translate(offset);
            AxisX?.Translate(offset);
            AxisY?.Translate(offset);
            AxisZ?.Translate(offset);
            InvalidateEdges();
        }

        public override string ToString()
        {
            // For example, this gives "Wall, 345, True".
            return $"{Name}, {IfcProductLabel}, {Visible.ToString()}";
        }

        /// <summary>
        /// Should be only called by EnsureEdgesComputed within a lock.
        /// </summary>
        protected void CalculateEdges()
        {
            // Must run inside the lock from EnsureEdgesComputed. Children whose geometry is not a
            // MeshGeometry3D are skipped, and each sharp-edge index is mapped to its vertex
            // position.
            var edges = new Point3DCollection();

            foreach (GeometryModel3D mesh in _displayedModels.Children)
            {
                var mesh3D = mesh.Geometry as MeshGeometry3D;

                if (mesh3D != null)
                {
                    Int32Collection index = MeshGeometryHelper.FindSharpEdges(mesh3D, 3);
                    for (var i = 0; i < index.Count; i++)
                    {
                        edges.Add(mesh3D.Positions[index[i]]);
                    }
                }
            }

            // The collection is frozen before it is published, so readers never see it half built.
            edges.Freeze();
            _edges = edges;
        }

        #endregion
    }
}
