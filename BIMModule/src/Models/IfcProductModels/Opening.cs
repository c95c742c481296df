/*
 * Represents an IFC opening that voids a parent element and builds its 3D and 2D representations.
 * The constructor takes the opening from a voids relation, starts it hidden and falls back to a
 * default colour. GenerateGeometry must run with a context set before Get2dRepresentationAt,
 * because the 2D cut reads the group that GenerateGeometry stores. Selection and hover swap the
 * material, and deselection restores it.
 */
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;
using Color = System.Windows.Media.Color;

namespace BIMModule.Models.IfcProductModels
{
    public class Opening : DrawableIfcNode
    {
        public DrawableIfcNode Parent;

        /// <summary>
        /// Opening element contained in IfcRelVoidsElement(s) (physical) for the specified ifcElement
        /// </summary>
        /// <param name="opening"></param>
        /// <param name="parent"></param>
        public Opening(IIfcRelVoidsElement opening, DrawableIfcNode parent) : base(opening.RelatedOpeningElement)
        {
            // The base constructor leaves the node visible, so openings are hidden here until
            // shown explicitly.
            Visible = false;
            Parent = parent;
            // The default opening colour is used when no colour could be read from the IFC
            // element.
            if (!this.ReadObjectColor(opening.RelatedOpeningElement))
                ObjectColor = ObraNexColors.OpeningDefaultColor;
        }

        public override string GetTypeStr()
        {
            return "Opening";
        }

        public override void GenerateGeometry()
        {
            // Without a context nothing is rebuilt, and any previously generated meshes stay in
            // place.
            if (context == null)
                return;
            ClearGeneratedMeshes();

            Model3DGroup openingGroup = new Model3DGroup();
            int shapeIndex = 0;

            foreach (XbimShapeInstance shape in Shapes)
            {
                // Shapes of any other representation type are skipped without advancing
                // shapeIndex, so the ids stay consecutive, for example 42_1 and 42_2 for label 42.
                if (shape.RepresentationType == XbimGeometryRepresentationType.OpeningsAndAdditionsExcludedNoBoundingBox)
                {
                    shapeIndex++;
                    string geomId = $"{IfcProductLabel}_{shapeIndex}";
                    ObraNexMeshGeometry3D mesh = CreateMeshFromShape(shape, shape.Transformation, geomId);
                    openingGroup.Children.Add((GeometryModel3D)mesh);
                }
            }


            openingGroup.Freeze();
            // The same frozen group serves as both the displayed model and the openings-included
            // model, and edges and bounds are recomputed from it.
            mDisplayed = openingGroup;
            mOpeningsIncluded = openingGroup;
            InvalidateEdges();
            CalculateBounds();
        }

        public override void HandleSelected()
        {
            ChangeMaterial(ObraNexColors.OpeningHighlightColor);
        }

        public override void HandleMouseOver()
        {
            ChangeMaterial(ObraNexColors.OpeningMouseOverColor);
        }

        public override void HandleDeselected()
        {
            ResetMaterial();
        }

        public override DrawableIfcNode2d Get2dRepresentationAt(CuttingPlane cutPlane)
        {
            DrawableIfcNode2d node = new DrawableIfcNode2d(this);
            // With no children or more than two, the empty node created above is returned with no
            // segments set.
            if (mOpeningsIncluded.Children.Count == 1) {
                node = base.Get2dRepresentationAt(cutPlane); 
            } else if (mOpeningsIncluded.Children.Count == 2) {
                List<Segment> openingSegments1 = getModelCrossSection(cutPlane, mOpeningsIncluded.Children[0] as GeometryModel3D ?? new GeometryModel3D());
                List<Segment> openingSegments2 = getModelCrossSection(cutPlane, mOpeningsIncluded.Children[1] as GeometryModel3D ?? new GeometryModel3D());
                openingSegments1 = Utils.SimplifySegments(openingSegments1 ?? new List<Segment>());
                openingSegments1 = Utils.SortSegments(openingSegments1 ?? new List<Segment>());
                openingSegments2 = Utils.SimplifySegments(openingSegments2 ?? new List<Segment>());
                openingSegments2 = Utils.SortSegments(openingSegments2 ?? new List<Segment>());
                // The two cleaned-up cross sections are merged into a single outline.
                node.NodeSegments = Utils.Union(openingSegments1, openingSegments2);
            }


            return node;
        }

        public override List<IfcProperty> GetProperties()
        {
            var properties = base.GetProperties();
            // "Opening" goes to position 1 and the IFC type, when known, to position 2, directly
            // after Name.
            InsertElementClassAndIfcType(properties, "Opening");
            return properties;
        }
    }
}
