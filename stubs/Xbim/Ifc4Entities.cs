// Stand-in for the Xbim toolkit (see Common.cs): the IFC4 entity classes that this project creates
// (with Instances.New) and reads, each implementing the interface it is read through. Inverse
// relations (containment, decomposition, properties, associations) are looked up in the model.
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

namespace Xbim.Ifc4.Kernel {
    public interface IfcDefinitionSelect : IIfcDefinitionSelect { }
    public interface IfcPropertySetDefinitionSelect : IIfcPropertySetDefinitionSelect { }

    public abstract class IfcRoot : PersistEntity, IIfcRoot {
        public IfcGloballyUniqueId GlobalId { get; set; } = Guid.NewGuid();
        public IfcLabel? Name { get; set; }
        public IfcText? Description { get; set; }

        protected IEnumerable<T> Find<T>(Func<T, bool> match) => Model.Instances.OfType<T>().Where(match);
    }

    public abstract class IfcObjectDefinition : IfcRoot, IIfcObjectDefinition, IfcDefinitionSelect {
        public IEnumerable<IIfcRelAggregates> IsDecomposedBy => Find<IfcRelAggregates>(r => r.RelatingObject == this);
        public IEnumerable<IIfcRelAssociates> HasAssociations => Find<IIfcRelAssociates>(r => r.RelatedObjects.Contains(this));
    }

    public abstract class IfcObject : IfcObjectDefinition, IIfcObject {
        public IfcLabel? ObjectType { get; set; }
        public IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy => Find<IfcRelDefinesByProperties>(r => r.RelatedObjects.Contains(this));
        public IEnumerable<IIfcRelDefinesByType> IsTypedBy => Enumerable.Empty<IIfcRelDefinesByType>();
    }

    public abstract class IfcProduct : IfcObject, IIfcProduct {
        public IfcObjectPlacement ObjectPlacement { get; set; }
        public IfcProductRepresentation Representation { get; set; }
        IIfcProductRepresentation IIfcProduct.Representation => Representation;
        public IIfcSpatialElement IsContainedIn => Find<IfcRelContainedInSpatialStructure>(r => r.RelatedElements.Contains(this)).FirstOrDefault()?.RelatingStructure;
    }

    public class IfcProject : IfcObjectDefinition {
        public IfcLabel? LongName { get; set; }
        public IfcUnitAssignment UnitsInContext { get; set; }

        /// <summary>SI units with the length in millimetres, and the model's 3D context.</summary>
        public void Initialize(ProjectUnits units) {
            Model.Instances.New<IfcGeometricRepresentationContext>(c => {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1e-5;
                c.WorldCoordinateSystem = Model.Instances.New<IfcAxis2Placement3D>(a => a.Location = Model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0)));
            });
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

    public class IfcPropertySet : IfcRoot, IIfcPropertySet, IfcPropertySetDefinitionSelect {
        public IItemSet<IfcProperty> HasProperties { get; } = new ItemSet<IfcProperty>();
        IItemSet<IIfcProperty> IIfcPropertySet.HasProperties => new ItemSetView<IfcProperty, IIfcProperty>(HasProperties);
    }

    public abstract class IfcRelationship : IfcRoot { }

    public class IfcRelDefinesByProperties : IfcRelationship, IIfcRelDefinesByProperties {
        public IItemSet<IfcObjectDefinition> RelatedObjects { get; } = new ItemSet<IfcObjectDefinition>();
        public IfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; set; }
        IIfcPropertySetDefinitionSelect IIfcRelDefinesByProperties.RelatingPropertyDefinition => RelatingPropertyDefinition;
    }

    public class IfcRelAggregates : IfcRelationship, IIfcRelAggregates {
        public IfcObjectDefinition RelatingObject { get; set; }
        public IItemSet<IfcObjectDefinition> RelatedObjects { get; } = new ItemSet<IfcObjectDefinition>();
        IItemSet<IIfcObjectDefinition> IIfcRelAggregates.RelatedObjects => new ItemSetView<IfcObjectDefinition, IIfcObjectDefinition>(RelatedObjects);
    }
}

namespace Xbim.Ifc4.ProductExtension {
    public abstract class IfcElement : IfcProduct, IIfcElement {
        public IfcIdentifier? Tag { get; set; }
    }

    public abstract class IfcFeatureElementSubtraction : IfcElement, IIfcFeatureElementSubtraction { }

    public class IfcOpeningElement : IfcFeatureElementSubtraction { }

    public abstract class IfcSpatialElement : IfcProduct, IIfcSpatialElement {
        public IfcLabel? LongName { get; set; }
    }

    public abstract class IfcSpatialStructureElement : IfcSpatialElement {
        public IfcElementCompositionEnum? CompositionType { get; set; }

        /// <summary>Contains the element in this structure (IfcRelContainedInSpatialStructure).</summary>
        public void AddElement(IfcProduct element) {
            var rel = Find<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure == this).FirstOrDefault()
                ?? Model.Instances.New<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure = this);
            rel.RelatedElements.Add(element);
        }
    }

    public class IfcBuilding : IfcSpatialStructureElement { }

    public class IfcBuildingStorey : IfcSpatialStructureElement, IIfcBuildingStorey { }

    public class IfcRelContainedInSpatialStructure : IfcRelationship {
        public IItemSet<IfcProduct> RelatedElements { get; } = new ItemSet<IfcProduct>();
        public IfcSpatialElement RelatingStructure { get; set; }
    }

    public class IfcRelAssociatesMaterial : IfcRelationship, IIfcRelAssociatesMaterial {
        public IItemSet<IfcDefinitionSelect> RelatedObjects { get; } = new ItemSet<IfcDefinitionSelect>();
        public IfcMaterialSelect RelatingMaterial { get; set; }
        IItemSet<IIfcDefinitionSelect> IIfcRelAssociates.RelatedObjects => new ItemSetView<IfcDefinitionSelect, IIfcDefinitionSelect>(RelatedObjects);
        IIfcMaterialSelect IIfcRelAssociatesMaterial.RelatingMaterial => RelatingMaterial;
    }

    public class IfcRelVoidsElement : IfcRelationship, IIfcRelVoidsElement {
        public IfcElement RelatingBuildingElement { get; set; }
        public IfcFeatureElementSubtraction RelatedOpeningElement { get; set; }
        IIfcElement IIfcRelVoidsElement.RelatingBuildingElement => RelatingBuildingElement;
        IIfcFeatureElementSubtraction IIfcRelVoidsElement.RelatedOpeningElement => RelatedOpeningElement;
    }
}

namespace Xbim.Ifc4.SharedBldgElements {
    public class IfcWall : IfcElement, IIfcWall {
        public IfcWallTypeEnum? PredefinedType { get; set; }
    }

    public class IfcWallStandardCase : IfcWall { }

    public class IfcSlab : IfcElement, IIfcSlab {
        public IfcSlabTypeEnum? PredefinedType { get; set; }
    }

    public class IfcBeam : IfcElement, IIfcBeam {
        public IfcBeamTypeEnum? PredefinedType { get; set; }
    }

    public class IfcBeamStandardCase : IfcBeam { }
}

namespace Xbim.Ifc4.GeometricConstraintResource {
    public abstract class IfcObjectPlacement : PersistEntity { }

    public class IfcLocalPlacement : IfcObjectPlacement {
        public IfcObjectPlacement PlacementRelTo { get; set; }
        public IfcAxis2Placement RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc4.GeometryResource {
    public interface IfcAxis2Placement { }

    public abstract class IfcRepresentationItem : PersistEntity, IIfcRepresentationItem, IfcLayeredItem { }

    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem { }

    public abstract class IfcPlacement : IfcGeometricRepresentationItem {
        public IfcCartesianPoint Location { get; set; }
    }

    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement {
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
    }

    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement {
        public IfcDirection RefDirection { get; set; }
    }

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

    public class IfcPolyline : IfcCurve, IIfcPolyline {
        public IItemSet<IfcCartesianPoint> Points { get; } = new ItemSet<IfcCartesianPoint>();
        IItemSet<IIfcCartesianPoint> IIfcPolyline.Points => new ItemSetView<IfcCartesianPoint, IIfcCartesianPoint>(Points);
    }

    public class IfcCompositeCurve : IfcCurve, IIfcCompositeCurve {
        public IItemSet<IfcCompositeCurveSegment> Segments { get; } = new ItemSet<IfcCompositeCurveSegment>();
        IItemSet<IIfcCompositeCurveSegment> IIfcCompositeCurve.Segments => new ItemSetView<IfcCompositeCurveSegment, IIfcCompositeCurveSegment>(Segments);
    }

    public class IfcCompositeCurveSegment : IfcGeometricRepresentationItem, IIfcCompositeCurveSegment {
        public bool SameSense { get; set; } = true;
        public IfcCurve ParentCurve { get; set; }
        IIfcCurve IIfcCompositeCurveSegment.ParentCurve => ParentCurve;
    }
}

namespace Xbim.Ifc4.GeometricModelResource {
    public interface IfcBooleanOperand { }

    public abstract class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand { }

    public abstract class IfcSweptAreaSolid : IfcSolidModel {
        public IfcProfileDef SweptArea { get; set; }
        public IfcAxis2Placement3D Position { get; set; }
    }

    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid {
        public IfcDirection ExtrudedDirection { get; set; }
        public IfcPositiveLengthMeasure Depth { get; set; }
    }

    public abstract class IfcManifoldSolidBrep : IfcSolidModel {
        public IfcClosedShell Outer { get; set; }
    }

    public class IfcFacetedBrep : IfcManifoldSolidBrep { }

    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand {
        public IfcBooleanOperator Operator { get; set; }
        public IfcBooleanOperand FirstOperand { get; set; }
        public IfcBooleanOperand SecondOperand { get; set; }
    }
}

namespace Xbim.Ifc4.TopologyResource {
    public class IfcClosedShell : PersistEntity {
        public IItemSet<IfcFace> CfsFaces { get; } = new ItemSet<IfcFace>();
    }

    public class IfcFace : PersistEntity {
        public IItemSet<IfcFaceBound> Bounds { get; } = new ItemSet<IfcFaceBound>();
    }

    public class IfcFaceBound : PersistEntity {
        public IfcLoop Bound { get; set; }
        public IfcBoolean Orientation { get; set; }
    }

    public abstract class IfcLoop : PersistEntity { }

    public class IfcPolyLoop : IfcLoop {
        public IItemSet<IfcCartesianPoint> Polygon { get; } = new ItemSet<IfcCartesianPoint>();
    }
}

namespace Xbim.Ifc4.ProfileResource {
    public abstract class IfcProfileDef : PersistEntity {
        public IfcProfileTypeEnum ProfileType { get; set; }
        public IfcLabel? ProfileName { get; set; }
    }

    public class IfcArbitraryClosedProfileDef : IfcProfileDef {
        public IfcCurve OuterCurve { get; set; }
    }
}

namespace Xbim.Ifc4.RepresentationResource {
    public abstract class IfcRepresentationContext : PersistEntity {
        public IfcLabel? ContextIdentifier { get; set; }
        public IfcLabel? ContextType { get; set; }
    }

    public class IfcGeometricRepresentationContext : IfcRepresentationContext {
        public IfcDimensionCount CoordinateSpaceDimension { get; set; }
        public double? Precision { get; set; }
        public IfcAxis2Placement WorldCoordinateSystem { get; set; }
    }

    public abstract class IfcRepresentation : PersistEntity, IIfcRepresentation, IfcLayeredItem {
        public IfcRepresentationContext ContextOfItems { get; set; }
        public IfcLabel? RepresentationIdentifier { get; set; }
        public IfcLabel? RepresentationType { get; set; }
        public IItemSet<IfcRepresentationItem> Items { get; } = new ItemSet<IfcRepresentationItem>();
        IItemSet<IIfcRepresentationItem> IIfcRepresentation.Items => new ItemSetView<IfcRepresentationItem, IIfcRepresentationItem>(Items);
    }

    public class IfcShapeRepresentation : IfcRepresentation, IIfcShapeRepresentation { }

    public abstract class IfcProductRepresentation : PersistEntity, IIfcProductRepresentation {
        public IItemSet<IfcRepresentation> Representations { get; } = new ItemSet<IfcRepresentation>();
        IItemSet<IIfcRepresentation> IIfcProductRepresentation.Representations => new ItemSetView<IfcRepresentation, IIfcRepresentation>(Representations);
    }

    public class IfcProductDefinitionShape : IfcProductRepresentation { }
}

namespace Xbim.Ifc4.MaterialResource {
    public interface IfcMaterialSelect : IIfcMaterialSelect { }

    public class IfcMaterial : PersistEntity, IIfcMaterial, IfcMaterialSelect {
        public IfcLabel Name { get; set; }
    }

    public class IfcMaterialLayer : PersistEntity, IIfcMaterialLayer, IfcMaterialSelect {
        public IfcMaterial Material { get; set; }
        public IfcNonNegativeLengthMeasure LayerThickness { get; set; }
        IIfcMaterial IIfcMaterialLayer.Material => Material;
    }

    public class IfcMaterialLayerSet : PersistEntity, IIfcMaterialLayerSet, IfcMaterialSelect {
        public IItemSet<IfcMaterialLayer> MaterialLayers { get; } = new ItemSet<IfcMaterialLayer>();
        public IfcLabel? LayerSetName { get; set; }
        IItemSet<IIfcMaterialLayer> IIfcMaterialLayerSet.MaterialLayers => new ItemSetView<IfcMaterialLayer, IIfcMaterialLayer>(MaterialLayers);
    }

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

    public class IfcSIUnit : PersistEntity, IfcUnit {
        public IfcUnitEnum UnitType { get; set; }
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    public class IfcUnitAssignment : PersistEntity {
        public IItemSet<IfcUnit> Units { get; } = new ItemSet<IfcUnit>();
    }
}

namespace Xbim.Ifc4.PresentationAppearanceResource {
    public interface IfcStyleAssignmentSelect : IIfcStyleAssignmentSelect { }
    public interface IfcSurfaceStyleElementSelect : IIfcSurfaceStyleElementSelect { }
    public interface IfcColourOrFactor : IIfcColourOrFactor { }

    public class IfcColourRgb : PersistEntity, IIfcColourRgb, IfcColourOrFactor {
        public IfcLabel? Name { get; set; }
        public IfcNormalisedRatioMeasure Red { get; set; }
        public IfcNormalisedRatioMeasure Green { get; set; }
        public IfcNormalisedRatioMeasure Blue { get; set; }
    }

    public class IfcStyledItem : IfcRepresentationItem, IIfcStyledItem {
        public IfcRepresentationItem Item { get; set; }
        public IItemSet<IfcStyleAssignmentSelect> Styles { get; } = new ItemSet<IfcStyleAssignmentSelect>();
        public IfcLabel? Name { get; set; }
        IIfcRepresentationItem IIfcStyledItem.Item => Item;
        IItemSet<IIfcStyleAssignmentSelect> IIfcStyledItem.Styles => new ItemSetView<IfcStyleAssignmentSelect, IIfcStyleAssignmentSelect>(Styles);
    }

    public class IfcSurfaceStyle : PersistEntity, IIfcSurfaceStyle, IfcStyleAssignmentSelect {
        public IfcLabel? Name { get; set; }
        public IfcSurfaceSide Side { get; set; }
        public IItemSet<IfcSurfaceStyleElementSelect> Styles { get; } = new ItemSet<IfcSurfaceStyleElementSelect>();
        IItemSet<IIfcSurfaceStyleElementSelect> IIfcSurfaceStyle.Styles => new ItemSetView<IfcSurfaceStyleElementSelect, IIfcSurfaceStyleElementSelect>(Styles);
    }

    public class IfcSurfaceStyleShading : PersistEntity, IIfcSurfaceStyleShading, IfcSurfaceStyleElementSelect {
        public IfcColourRgb SurfaceColour { get; set; }
        public IfcNormalisedRatioMeasure? Transparency { get; set; }
        IIfcColourRgb IIfcSurfaceStyleShading.SurfaceColour => SurfaceColour;
    }

    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading, IIfcSurfaceStyleRendering {
        public IfcColourOrFactor DiffuseColour { get; set; }
        IIfcColourOrFactor IIfcSurfaceStyleRendering.DiffuseColour => DiffuseColour;
    }
}

namespace Xbim.Ifc4.PresentationOrganizationResource {
    public interface IfcLayeredItem { }

    public class IfcPresentationLayerAssignment : PersistEntity {
        public IfcLabel Name { get; set; }
        public IItemSet<IfcLayeredItem> AssignedItems { get; } = new ItemSet<IfcLayeredItem>();
    }
}

namespace Xbim.Ifc4.PropertyResource {
    public abstract class IfcProperty : PersistEntity, IIfcProperty {
        public IfcIdentifier Name { get; set; }
        public IfcText? Description { get; set; }
    }

    public class IfcPropertySingleValue : IfcProperty, IIfcPropertySingleValue {
        public IfcValue NominalValue { get; set; }
        IIfcValue IIfcPropertySingleValue.NominalValue => NominalValue;
    }
}
