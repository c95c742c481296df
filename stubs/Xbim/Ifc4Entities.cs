// Stand-in for the Xbim toolkit (see Common.cs): the IFC4 entity classes that this project creates
// (with Instances.New) and reads, each implementing the interface it is read through, with its STEP
// attributes in IFC4's order ([Step]). Inverse relations (containment, decomposition, properties,
// associations) are looked up in the model.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.Ifc4.UtilityResource;
using Xbim.Ifc4.ActorResource;

namespace Xbim.Ifc4.Kernel {
    public interface IfcDefinitionSelect : IIfcDefinitionSelect { }
    public interface IfcPropertySetDefinitionSelect : IIfcPropertySetDefinitionSelect { }

    [Step("GlobalId", "OwnerHistory", "Name", "Description")]
    public abstract class IfcRoot : PersistEntity, IIfcRoot {
        public IfcGloballyUniqueId GlobalId { get; set; } = Guid.NewGuid();
        public IfcOwnerHistory OwnerHistory { get; set; }
        public IfcLabel? Name { get; set; }
        public IfcText? Description { get; set; }

        protected IEnumerable<T> Find<T>(Func<T, bool> match) => Model.Instances.OfType<T>().Where(match);
    }

    public abstract class IfcObjectDefinition : IfcRoot, IIfcObjectDefinition, IfcDefinitionSelect {
        public IEnumerable<IIfcRelAggregates> IsDecomposedBy => Find<IfcRelAggregates>(r => r.RelatingObject == this);
        public IEnumerable<IIfcRelAssociates> HasAssociations => Find<IIfcRelAssociates>(r => r.RelatedObjects.Contains(this));
    }

    [Step("ObjectType")]
    public abstract class IfcObject : IfcObjectDefinition, IIfcObject {
        public IfcLabel? ObjectType { get; set; }
        public IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy => Find<IfcRelDefinesByProperties>(r => r.RelatedObjects.Contains(this));
        /// <summary>
        /// IsTypedBy is always empty in this stub, even when an IfcRelDefinesByType names this
        /// object; Xbim's IFC4 IfcObject finds those relations in the model, as IsDefinedBy does
        /// here.
        /// </summary>
        public IEnumerable<IIfcRelDefinesByType> IsTypedBy => Enumerable.Empty<IIfcRelDefinesByType>();
    }

    [Step("ObjectPlacement", "Representation")]
    public abstract class IfcProduct : IfcObject, IIfcProduct {
        public IfcObjectPlacement ObjectPlacement { get; set; }
        public IfcProductRepresentation Representation { get; set; }
        IIfcProductRepresentation IIfcProduct.Representation => Representation;
        public IIfcSpatialElement IsContainedIn => Find<IfcRelContainedInSpatialStructure>(r => r.RelatedElements.Contains(this)).FirstOrDefault()?.RelatingStructure;
    }

    [Step("ObjectType", "LongName", "Phase", "RepresentationContexts", "UnitsInContext")]
    public class IfcProject : IfcObjectDefinition {
        public IfcLabel? ObjectType { get; set; }
        public IfcLabel? LongName { get; set; }
        public IItemSet<IfcRepresentationContext> RepresentationContexts { get; } = new ItemSet<IfcRepresentationContext>();
        public IfcUnitAssignment UnitsInContext { get; set; }

        /// <summary>SI units with the length in millimetres, and the model's 3D context.</summary>
        public void Initialize(ProjectUnits units) {
            // The units argument is never read, so this stub always adds the same 3D context and
            // the millimetre, square-metre and cubic-metre SI units; Xbim's Initialize chooses the
            // units from that argument.
            RepresentationContexts.Add(Model.Instances.New<IfcGeometricRepresentationContext>(c => {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1e-5;
                c.WorldCoordinateSystem = Model.Instances.New<IfcAxis2Placement3D>(a => a.Location = Model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0)));
            }));
            UnitsInContext = Model.Instances.New<IfcUnitAssignment>();
            UnitsInContext.Units.Add(Model.Instances.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Prefix = IfcSIPrefix.MILLI; u.Name = IfcSIUnitName.METRE; }));
            UnitsInContext.Units.Add(Model.Instances.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.AREAUNIT; u.Name = IfcSIUnitName.SQUARE_METRE; }));
            UnitsInContext.Units.Add(Model.Instances.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.VOLUMEUNIT; u.Name = IfcSIUnitName.CUBIC_METRE; }));
        }

        public void AddBuilding(IfcBuilding building) {
            var rel = Find<IfcRelAggregates>(r => r.RelatingObject == this).FirstOrDefault()
                ?? Model.Instances.New<IfcRelAggregates>(r => r.RelatingObject = this);
            rel.RelatedObjects.Add(building);
        }
    }

    [Step("HasProperties")]
    public class IfcPropertySet : IfcRoot, IIfcPropertySet, IfcPropertySetDefinitionSelect {
        public IItemSet<IfcProperty> HasProperties { get; } = new ItemSet<IfcProperty>();
        IItemSet<IIfcProperty> IIfcPropertySet.HasProperties => new ItemSetView<IfcProperty, IIfcProperty>(HasProperties);
    }

    public abstract class IfcRelationship : IfcRoot { }

    [Step("RelatedObjects", "RelatingPropertyDefinition")]
    public class IfcRelDefinesByProperties : IfcRelationship, IIfcRelDefinesByProperties {
        public IItemSet<IfcObjectDefinition> RelatedObjects { get; } = new ItemSet<IfcObjectDefinition>();
        public IfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; set; }
        IIfcPropertySetDefinitionSelect IIfcRelDefinesByProperties.RelatingPropertyDefinition => RelatingPropertyDefinition;
    }

    [Step("RelatingObject", "RelatedObjects")]
    public class IfcRelAggregates : IfcRelationship, IIfcRelAggregates {
        public IfcObjectDefinition RelatingObject { get; set; }
        public IItemSet<IfcObjectDefinition> RelatedObjects { get; } = new ItemSet<IfcObjectDefinition>();
        IItemSet<IIfcObjectDefinition> IIfcRelAggregates.RelatedObjects => new ItemSetView<IfcObjectDefinition, IIfcObjectDefinition>(RelatedObjects);
    }
}

namespace Xbim.Ifc4.ProductExtension {
    [Step("Tag")]
    public abstract class IfcElement : IfcProduct, IIfcElement {
        public IfcIdentifier? Tag { get; set; }
    }

    public abstract class IfcFeatureElementSubtraction : IfcElement, IIfcFeatureElementSubtraction { }

    [Step("PredefinedType")]
    public class IfcOpeningElement : IfcFeatureElementSubtraction { }

    [Step("LongName")]
    public abstract class IfcSpatialElement : IfcProduct, IIfcSpatialElement {
        public IfcLabel? LongName { get; set; }
    }

    [Step("CompositionType")]
    public abstract class IfcSpatialStructureElement : IfcSpatialElement {
        public IfcElementCompositionEnum? CompositionType { get; set; }

        /// <summary>Contains the element in this structure (IfcRelContainedInSpatialStructure).</summary>
        public void AddElement(IfcProduct element) {
            var rel = Find<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure == this).FirstOrDefault()
                ?? Model.Instances.New<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure = this);
            rel.RelatedElements.Add(element);
        }
    }

    [Step("RefLatitude", "RefLongitude", "RefElevation", "LandTitleNumber", "SiteAddress")]
    public class IfcSite : IfcSpatialStructureElement { }

    [Step("ElevationOfRefHeight", "ElevationOfTerrain", "BuildingAddress")]
    public class IfcBuilding : IfcSpatialStructureElement { }

    [Step("Elevation")]
    public class IfcBuildingStorey : IfcSpatialStructureElement, IIfcBuildingStorey { }

    [Step("RelatedElements", "RelatingStructure")]
    public class IfcRelContainedInSpatialStructure : IfcRelationship {
        public IItemSet<IfcProduct> RelatedElements { get; } = new ItemSet<IfcProduct>();
        public IfcSpatialElement RelatingStructure { get; set; }
    }

    [Step("RelatedObjects", "RelatingMaterial")]
    public class IfcRelAssociatesMaterial : IfcRelationship, IIfcRelAssociatesMaterial {
        public IItemSet<IfcDefinitionSelect> RelatedObjects { get; } = new ItemSet<IfcDefinitionSelect>();
        public IfcMaterialSelect RelatingMaterial { get; set; }
        IItemSet<IIfcDefinitionSelect> IIfcRelAssociates.RelatedObjects => new ItemSetView<IfcDefinitionSelect, IIfcDefinitionSelect>(RelatedObjects);
        IIfcMaterialSelect IIfcRelAssociatesMaterial.RelatingMaterial => RelatingMaterial;
    }

    [Step("RelatingBuildingElement", "RelatedOpeningElement")]
    public class IfcRelVoidsElement : IfcRelationship, IIfcRelVoidsElement {
        public IfcElement RelatingBuildingElement { get; set; }
        public IfcFeatureElementSubtraction RelatedOpeningElement { get; set; }
        IIfcElement IIfcRelVoidsElement.RelatingBuildingElement => RelatingBuildingElement;
        IIfcFeatureElementSubtraction IIfcRelVoidsElement.RelatedOpeningElement => RelatedOpeningElement;
    }
}

namespace Xbim.Ifc4.SharedBldgElements {
    [Step("PredefinedType")]
    public class IfcWall : IfcElement, IIfcWall {
        public IfcWallTypeEnum? PredefinedType { get; set; }
    }

    public class IfcWallStandardCase : IfcWall { }

    [Step("PredefinedType")]
    public class IfcSlab : IfcElement, IIfcSlab {
        public IfcSlabTypeEnum? PredefinedType { get; set; }
    }

    [Step("PredefinedType")]
    public class IfcBeam : IfcElement, IIfcBeam {
        public IfcBeamTypeEnum? PredefinedType { get; set; }
    }

    public class IfcBeamStandardCase : IfcBeam { }

    [Step("PredefinedType")]
    public class IfcColumn : IfcElement, IIfcColumn { }

    [Step("PredefinedType")]
    public class IfcBuildingElementProxy : IfcElement, IIfcBuildingElementProxy { }
}

namespace Xbim.Ifc4.StructuralElementsDomain {
    [Step("SteelGrade", "NominalDiameter", "CrossSectionArea", "BarLength", "PredefinedType", "BarSurface")]
    public class IfcReinforcingBar : IfcElement, IIfcReinforcingBar {
        public IfcPositiveLengthMeasure? NominalDiameter { get; set; }
        public IfcPositiveLengthMeasure? BarLength { get; set; }
    }
}

namespace Xbim.Ifc4.GeometricConstraintResource {
    public abstract class IfcObjectPlacement : PersistEntity { }

    [Step("PlacementRelTo", "RelativePlacement")]
    public class IfcLocalPlacement : IfcObjectPlacement {
        public IfcObjectPlacement PlacementRelTo { get; set; }
        public IfcAxis2Placement RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc4.GeometryResource {
    public interface IfcAxis2Placement { }

    public abstract class IfcRepresentationItem : PersistEntity, IIfcRepresentationItem, IfcLayeredItem { }

    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem { }

    [Step("Location")]
    public abstract class IfcPlacement : IfcGeometricRepresentationItem {
        public IfcCartesianPoint Location { get; set; }
    }

    [Step("Axis", "RefDirection")]
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement {
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
    }

    [Step("RefDirection")]
    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement {
        public IfcDirection RefDirection { get; set; }
    }

    [Step("Coordinates")]
    public class IfcCartesianPoint : IfcGeometricRepresentationItem, IIfcCartesianPoint {
        public IItemSet<IfcLengthMeasure> Coordinates { get; } = new ItemSet<IfcLengthMeasure>();
        public double X => Coordinates.Count > 0 ? Coordinates[0] : 0;
        public double Y => Coordinates.Count > 1 ? Coordinates[1] : 0;
        public double Z => Coordinates.Count > 2 ? Coordinates[2] : 0;

        public void SetXY(double x, double y) {
            Coordinates.Clear();
            Coordinates.Add(x);
            Coordinates.Add(y);
        }

        public void SetXYZ(double x, double y, double z) {
            SetXY(x, y);
            Coordinates.Add(z);
        }
    }

    [Step("DirectionRatios")]
    public class IfcDirection : IfcGeometricRepresentationItem, IIfcDirection {
        public IItemSet<double> DirectionRatios { get; } = new ItemSet<double>();
        public double X => DirectionRatios.Count > 0 ? DirectionRatios[0] : 0;
        public double Y => DirectionRatios.Count > 1 ? DirectionRatios[1] : 0;
        public double Z => DirectionRatios.Count > 2 ? DirectionRatios[2] : 0;

        public void SetXYZ(double x, double y, double z) {
            DirectionRatios.Clear();
            DirectionRatios.Add(x);
            DirectionRatios.Add(y);
            DirectionRatios.Add(z);
        }
    }

    public abstract class IfcCurve : IfcGeometricRepresentationItem, IIfcCurve { }

    [Step("Points")]
    public class IfcPolyline : IfcCurve, IIfcPolyline {
        public IItemSet<IfcCartesianPoint> Points { get; } = new ItemSet<IfcCartesianPoint>();
        IItemSet<IIfcCartesianPoint> IIfcPolyline.Points => new ItemSetView<IfcCartesianPoint, IIfcCartesianPoint>(Points);
    }

    [Step("Segments", "SelfIntersect")]
    public class IfcCompositeCurve : IfcCurve, IIfcCompositeCurve {
        public IItemSet<IfcCompositeCurveSegment> Segments { get; } = new ItemSet<IfcCompositeCurveSegment>();
        public bool SelfIntersect { get; set; }
        IItemSet<IIfcCompositeCurveSegment> IIfcCompositeCurve.Segments => new ItemSetView<IfcCompositeCurveSegment, IIfcCompositeCurveSegment>(Segments);
    }

    [Step("Transition", "SameSense", "ParentCurve")]
    public class IfcCompositeCurveSegment : IfcGeometricRepresentationItem, IIfcCompositeCurveSegment {
        public IfcTransitionCode Transition { get; set; } = IfcTransitionCode.CONTINUOUS;
        public bool SameSense { get; set; } = true;
        public IfcCurve ParentCurve { get; set; }
        IIfcCurve IIfcCompositeCurveSegment.ParentCurve => ParentCurve;
    }

    [Step("BasisCurve", "Trim1", "Trim2", "SenseAgreement", "MasterRepresentation")]
    public class IfcTrimmedCurve : IfcCurve, IIfcTrimmedCurve {
        public IfcCurve BasisCurve { get; set; }
        public IItemSet<IIfcTrimmingSelect> Trim1 { get; } = new ItemSet<IIfcTrimmingSelect>();
        public IItemSet<IIfcTrimmingSelect> Trim2 { get; } = new ItemSet<IIfcTrimmingSelect>();
        public IfcBoolean SenseAgreement { get; set; }
        IIfcCurve IIfcTrimmedCurve.BasisCurve => BasisCurve;
    }

    [Step("Pnt", "Dir")]
    public class IfcLine : IfcCurve, IIfcLine {
        public IfcCartesianPoint Pnt { get; set; }
        public IfcVector Dir { get; set; }
        IIfcCartesianPoint IIfcLine.Pnt => Pnt;
        IIfcVector IIfcLine.Dir => Dir;
    }

    [Step("Orientation", "Magnitude")]
    public class IfcVector : IfcGeometricRepresentationItem, IIfcVector {
        public IfcDirection Orientation { get; set; }
        public IfcLengthMeasure Magnitude { get; set; }
        IIfcDirection IIfcVector.Orientation => Orientation;
    }

    [Step("MappingOrigin", "MappedRepresentation")]
    public class IfcRepresentationMap : PersistEntity, IIfcRepresentationMap {
        public IfcAxis2Placement MappingOrigin { get; set; }
        public IfcRepresentation MappedRepresentation { get; set; }
        IIfcRepresentation IIfcRepresentationMap.MappedRepresentation => MappedRepresentation;
    }

    [Step("MappingSource", "MappingTarget")]
    public class IfcMappedItem : IfcRepresentationItem, IIfcMappedItem {
        public IfcRepresentationMap MappingSource { get; set; }
        public IfcCartesianTransformationOperator MappingTarget { get; set; }
        IIfcRepresentationMap IIfcMappedItem.MappingSource => MappingSource;
        IIfcCartesianTransformationOperator IIfcMappedItem.MappingTarget => MappingTarget;
    }

    [Step("Axis1", "Axis2", "LocalOrigin", "Scale")]
    public abstract class IfcCartesianTransformationOperator : IfcGeometricRepresentationItem, IIfcCartesianTransformationOperator {
        public IfcDirection Axis1 { get; set; }
        public IfcDirection Axis2 { get; set; }
        public IfcCartesianPoint LocalOrigin { get; set; }
        public double? Scale { get; set; }
        IIfcCartesianPoint IIfcCartesianTransformationOperator.LocalOrigin => LocalOrigin;
    }

    [Step("Axis3")]
    public class IfcCartesianTransformationOperator3D : IfcCartesianTransformationOperator {
        public IfcDirection Axis3 { get; set; }
    }
}

namespace Xbim.Ifc4.GeometricModelResource {
    public interface IfcBooleanOperand { }

    public abstract class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand { }

    [Step("SweptArea", "Position")]
    public abstract class IfcSweptAreaSolid : IfcSolidModel {
        public IfcProfileDef SweptArea { get; set; }
        public IfcAxis2Placement3D Position { get; set; }
    }

    [Step("ExtrudedDirection", "Depth")]
    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid {
        public IfcDirection ExtrudedDirection { get; set; }
        public IfcPositiveLengthMeasure Depth { get; set; }
    }

    [Step("Outer")]
    public abstract class IfcManifoldSolidBrep : IfcSolidModel {
        public IfcClosedShell Outer { get; set; }
    }

    public class IfcFacetedBrep : IfcManifoldSolidBrep { }

    [Step("Directrix", "Radius", "InnerRadius", "StartParam", "EndParam")]
    public class IfcSweptDiskSolid : IfcSolidModel, IIfcSweptDiskSolid {
        public IfcCurve Directrix { get; set; }
        public IfcPositiveLengthMeasure Radius { get; set; }
        IIfcCurve IIfcSweptDiskSolid.Directrix => Directrix;
    }

    [Step("Operator", "FirstOperand", "SecondOperand")]
    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand {
        public IfcBooleanOperator Operator { get; set; }
        public IfcBooleanOperand FirstOperand { get; set; }
        public IfcBooleanOperand SecondOperand { get; set; }
    }
}

namespace Xbim.Ifc4.TopologyResource {
    [Step("CfsFaces")]
    public class IfcClosedShell : PersistEntity {
        public IItemSet<IfcFace> CfsFaces { get; } = new ItemSet<IfcFace>();
    }

    [Step("Bounds")]
    public class IfcFace : PersistEntity {
        public IItemSet<IfcFaceBound> Bounds { get; } = new ItemSet<IfcFaceBound>();
    }

    [Step("Bound", "Orientation")]
    public class IfcFaceBound : PersistEntity {
        public IfcLoop Bound { get; set; }
        public IfcBoolean Orientation { get; set; }
    }

    public abstract class IfcLoop : PersistEntity { }

    [Step("Polygon")]
    public class IfcPolyLoop : IfcLoop {
        public IItemSet<IfcCartesianPoint> Polygon { get; } = new ItemSet<IfcCartesianPoint>();
    }
}

namespace Xbim.Ifc4.ProfileResource {
    [Step("ProfileType", "ProfileName")]
    public abstract class IfcProfileDef : PersistEntity {
        public IfcProfileTypeEnum ProfileType { get; set; }
        public IfcLabel? ProfileName { get; set; }
    }

    [Step("OuterCurve")]
    public class IfcArbitraryClosedProfileDef : IfcProfileDef {
        public IfcCurve OuterCurve { get; set; }
    }

    [Step("Position")]
    public abstract class IfcParameterizedProfileDef : IfcProfileDef {
        public IfcAxis2Placement2D Position { get; set; }
    }

    [Step("XDim", "YDim")]
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef {
        public IfcPositiveLengthMeasure XDim { get; set; }
        public IfcPositiveLengthMeasure YDim { get; set; }
    }
}

namespace Xbim.Ifc4.RepresentationResource {
    [Step("ContextIdentifier", "ContextType")]
    public abstract class IfcRepresentationContext : PersistEntity {
        public IfcLabel? ContextIdentifier { get; set; }
        public IfcLabel? ContextType { get; set; }
    }

    [Step("CoordinateSpaceDimension", "Precision", "WorldCoordinateSystem", "TrueNorth")]
    public class IfcGeometricRepresentationContext : IfcRepresentationContext {
        public IfcDimensionCount CoordinateSpaceDimension { get; set; }
        public double? Precision { get; set; }
        public IfcAxis2Placement WorldCoordinateSystem { get; set; }
    }

    [Step("ContextOfItems", "RepresentationIdentifier", "RepresentationType", "Items")]
    public abstract class IfcRepresentation : PersistEntity, IIfcRepresentation, IfcLayeredItem {
        public IfcRepresentationContext ContextOfItems { get; set; }
        public IfcLabel? RepresentationIdentifier { get; set; }
        public IfcLabel? RepresentationType { get; set; }
        public IItemSet<IfcRepresentationItem> Items { get; } = new ItemSet<IfcRepresentationItem>();
        IItemSet<IIfcRepresentationItem> IIfcRepresentation.Items => new ItemSetView<IfcRepresentationItem, IIfcRepresentationItem>(Items);
    }

    public class IfcShapeRepresentation : IfcRepresentation, IIfcShapeRepresentation { }

    [Step("Name", "Description", "Representations")]
    public abstract class IfcProductRepresentation : PersistEntity, IIfcProductRepresentation {
        public IItemSet<IfcRepresentation> Representations { get; } = new ItemSet<IfcRepresentation>();
        IItemSet<IIfcRepresentation> IIfcProductRepresentation.Representations => new ItemSetView<IfcRepresentation, IIfcRepresentation>(Representations);
    }

    public class IfcProductDefinitionShape : IfcProductRepresentation { }
}

namespace Xbim.Ifc4.MaterialResource {
    public interface IfcMaterialSelect : IIfcMaterialSelect { }

    [Step("Name", "Description", "Category")]
    public class IfcMaterial : PersistEntity, IIfcMaterial, IfcMaterialSelect {
        public IfcLabel Name { get; set; }
    }

    [Step("Material", "LayerThickness", "IsVentilated", "Name", "Description", "Category", "Priority")]
    public class IfcMaterialLayer : PersistEntity, IIfcMaterialLayer, IfcMaterialSelect {
        public IfcMaterial Material { get; set; }
        public IfcNonNegativeLengthMeasure LayerThickness { get; set; }
        IIfcMaterial IIfcMaterialLayer.Material => Material;
    }

    [Step("MaterialLayers", "LayerSetName", "Description")]
    public class IfcMaterialLayerSet : PersistEntity, IIfcMaterialLayerSet, IfcMaterialSelect {
        public IItemSet<IfcMaterialLayer> MaterialLayers { get; } = new ItemSet<IfcMaterialLayer>();
        public IfcLabel? LayerSetName { get; set; }
        IItemSet<IIfcMaterialLayer> IIfcMaterialLayerSet.MaterialLayers => new ItemSetView<IfcMaterialLayer, IIfcMaterialLayer>(MaterialLayers);
    }

    [Step("ForLayerSet", "LayerSetDirection", "DirectionSense", "OffsetFromReferenceLine", "ReferenceExtent")]
    public class IfcMaterialLayerSetUsage : PersistEntity, IIfcMaterialLayerSetUsage, IfcMaterialSelect {
        public IfcMaterialLayerSet ForLayerSet { get; set; }
        public IfcLayerSetDirectionEnum LayerSetDirection { get; set; }
        public IfcDirectionSenseEnum DirectionSense { get; set; }
        public IfcLengthMeasure OffsetFromReferenceLine { get; set; }
        IIfcMaterialLayerSet IIfcMaterialLayerSetUsage.ForLayerSet => ForLayerSet;
    }
}

namespace Xbim.Ifc4.MeasureResource {
    public interface IfcUnit { }

    [Step("*", "UnitType", "Prefix", "Name")]
    public class IfcSIUnit : PersistEntity, IfcUnit {
        public IfcUnitEnum UnitType { get; set; }
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    [Step("Units")]
    public class IfcUnitAssignment : PersistEntity {
        public IItemSet<IfcUnit> Units { get; } = new ItemSet<IfcUnit>();
    }
}

namespace Xbim.Ifc4.PresentationAppearanceResource {
    public interface IfcStyleAssignmentSelect : IIfcStyleAssignmentSelect { }
    public interface IfcSurfaceStyleElementSelect : IIfcSurfaceStyleElementSelect { }
    public interface IfcColourOrFactor : IIfcColourOrFactor { }

    [Step("Name", "Red", "Green", "Blue")]
    public class IfcColourRgb : PersistEntity, IIfcColourRgb, IfcColourOrFactor {
        public IfcLabel? Name { get; set; }
        public IfcNormalisedRatioMeasure Red { get; set; }
        public IfcNormalisedRatioMeasure Green { get; set; }
        public IfcNormalisedRatioMeasure Blue { get; set; }
    }

    [Step("Item", "Styles", "Name")]
    public class IfcStyledItem : IfcRepresentationItem, IIfcStyledItem {
        public IfcRepresentationItem Item { get; set; }
        public IItemSet<IfcStyleAssignmentSelect> Styles { get; } = new ItemSet<IfcStyleAssignmentSelect>();
        public IfcLabel? Name { get; set; }
        IIfcRepresentationItem IIfcStyledItem.Item => Item;
        IItemSet<IIfcStyleAssignmentSelect> IIfcStyledItem.Styles => new ItemSetView<IfcStyleAssignmentSelect, IIfcStyleAssignmentSelect>(Styles);
    }

    [Step("Name", "Side", "Styles")]
    public class IfcSurfaceStyle : PersistEntity, IIfcSurfaceStyle, IfcStyleAssignmentSelect {
        public IfcLabel? Name { get; set; }
        public IfcSurfaceSide Side { get; set; }
        public IItemSet<IfcSurfaceStyleElementSelect> Styles { get; } = new ItemSet<IfcSurfaceStyleElementSelect>();
        IItemSet<IIfcSurfaceStyleElementSelect> IIfcSurfaceStyle.Styles => new ItemSetView<IfcSurfaceStyleElementSelect, IIfcSurfaceStyleElementSelect>(Styles);
    }

    [Step("SurfaceColour", "Transparency")]
    public class IfcSurfaceStyleShading : PersistEntity, IIfcSurfaceStyleShading, IfcSurfaceStyleElementSelect {
        public IfcColourRgb SurfaceColour { get; set; }
        public IfcNormalisedRatioMeasure? Transparency { get; set; }
        IIfcColourRgb IIfcSurfaceStyleShading.SurfaceColour => SurfaceColour;
    }

    [Step("DiffuseColour", "TransmissionColour", "DiffuseTransmissionColour", "ReflectionColour", "SpecularColour", "SpecularHighlight", "ReflectanceMethod")]
    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading, IIfcSurfaceStyleRendering {
        public IfcColourOrFactor DiffuseColour { get; set; }
        public IfcReflectanceMethodEnum ReflectanceMethod { get; set; } = IfcReflectanceMethodEnum.NOTDEFINED;
        IIfcColourOrFactor IIfcSurfaceStyleRendering.DiffuseColour => DiffuseColour;
    }
}

namespace Xbim.Ifc4.PresentationOrganizationResource {
    public interface IfcLayeredItem { }

    [Step("Name", "Description", "AssignedItems", "Identifier")]
    public class IfcPresentationLayerAssignment : PersistEntity {
        public IfcLabel Name { get; set; }
        public IItemSet<IfcLayeredItem> AssignedItems { get; } = new ItemSet<IfcLayeredItem>();
    }
}

namespace Xbim.Ifc4.PropertyResource {
    [Step("Name", "Description")]
    public abstract class IfcProperty : PersistEntity, IIfcProperty {
        public IfcIdentifier Name { get; set; }
        public IfcText? Description { get; set; }
    }

    [Step("NominalValue", "Unit")]
    public class IfcPropertySingleValue : IfcProperty, IIfcPropertySingleValue {
        public IfcValue NominalValue { get; set; }
        IIfcValue IIfcPropertySingleValue.NominalValue => NominalValue;
    }
}

namespace Xbim.Ifc4.ActorResource {
    [Step("Identification", "FamilyName", "GivenName", "MiddleNames", "PrefixTitles", "SuffixTitles", "Roles", "Addresses")]
    public class IfcPerson : PersistEntity {
        public IfcLabel? FamilyName { get; set; }
        public IfcLabel? GivenName { get; set; }
    }

    [Step("Identification", "Name", "Description", "Roles", "Addresses")]
    public class IfcOrganization : PersistEntity, IIfcOrganization {
        public IfcLabel Name { get; set; }
        public IfcText? Description { get; set; }
    }

    [Step("ThePerson", "TheOrganization", "Roles")]
    public class IfcPersonAndOrganization : PersistEntity {
        public IfcPerson ThePerson { get; set; }
        public IfcOrganization TheOrganization { get; set; }
    }
}

namespace Xbim.Ifc4.UtilityResource {
    [Step("ApplicationDeveloper", "Version", "ApplicationFullName", "ApplicationIdentifier")]
    public class IfcApplication : PersistEntity, IIfcApplication {
        public IfcOrganization ApplicationDeveloper { get; set; }
        public IfcLabel Version { get; set; }
        public IfcLabel ApplicationFullName { get; set; }
        public IfcIdentifier ApplicationIdentifier { get; set; }
        IIfcOrganization IIfcApplication.ApplicationDeveloper => ApplicationDeveloper;
    }

    [Step("OwningUser", "OwningApplication", "State", "ChangeAction", "LastModifiedDate", "LastModifyingUser", "LastModifyingApplication", "CreationDate")]
    public class IfcOwnerHistory : PersistEntity {
        public IfcPersonAndOrganization OwningUser { get; set; }
        public IfcApplication OwningApplication { get; set; }
        public IfcChangeActionEnum? ChangeAction { get; set; }
        public IfcTimeStamp CreationDate { get; set; }
    }
}
