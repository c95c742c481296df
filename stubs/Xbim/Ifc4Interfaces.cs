// Stand-in for the Xbim toolkit (see Common.cs): the IFC4 interfaces and enumerations that this
// project reads entities through.
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.UtilityResource;

namespace Xbim.Ifc4.Interfaces {
    public enum IfcBeamTypeEnum { BEAM, JOIST, HOLLOWCORE, LINTEL, SPANDREL, T_BEAM, USERDEFINED, NOTDEFINED }
    public enum IfcSlabTypeEnum { FLOOR, ROOF, LANDING, BASESLAB, USERDEFINED, NOTDEFINED }
    public enum IfcWallTypeEnum { MOVABLE, PARAPET, PARTITIONING, PLUMBINGWALL, SHEAR, SOLIDWALL, STANDARD, POLYGONAL, ELEMENTEDWALL, USERDEFINED, NOTDEFINED }
    public enum IfcBooleanOperator { UNION, INTERSECTION, DIFFERENCE }
    public enum IfcDirectionSenseEnum { POSITIVE, NEGATIVE }
    public enum IfcElementCompositionEnum { COMPLEX, ELEMENT, PARTIAL }
    public enum IfcLayerSetDirectionEnum { AXIS1, AXIS2, AXIS3 }
    public enum IfcProfileTypeEnum { CURVE, AREA }
    /// <summary>
    /// Only six unit names are declared here, while the IFC4 enumeration in Xbim lists every SI
    /// unit, starting with AMPERE. Members such as AMPERE or KELVIN therefore do not exist in this
    /// stub, and a member's integer value here differs from the library's.
    /// </summary>
    public enum IfcSIUnitName { METRE, SQUARE_METRE, CUBIC_METRE, GRAM, SECOND, RADIAN }
    /// <summary>
    /// Only three prefixes exist here, while the IFC4 enumeration in Xbim runs from EXA down to
    /// ATTO. Casting an int to or from this enum therefore gives other members than the library
    /// would.
    /// </summary>
    public enum IfcSIPrefix { KILO, CENTI, MILLI }
    public enum IfcSurfaceSide { POSITIVE, NEGATIVE, BOTH }
    public enum IfcTransitionCode { DISCONTINUOUS, CONTINUOUS, CONTSAMEGRADIENT, CONTSAMEGRADIENTSAMECURVATURE }
    public enum IfcReflectanceMethodEnum { BLINN, FLAT, GLASS, MATT, METAL, MIRROR, PHONG, PLASTIC, STRAUSS, NOTDEFINED }
    public enum IfcChangeActionEnum { NOCHANGE, MODIFIED, ADDED, DELETED, NOTDEFINED }
    /// <summary>
    /// Only six unit kinds are declared here, while the library's IFC4 enumeration has many more,
    /// starting with ABSORBEDDOSEUNIT. The integer values of LENGTHUNIT and the others therefore
    /// differ from the library's, and the other kinds cannot be named in this stub.
    /// </summary>
    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT, MASSUNIT, TIMEUNIT, PLANEANGLEUNIT }

    public interface IIfcValue : IExpressValueType { }
    public interface IIfcDefinitionSelect { }
    public interface IIfcMaterialSelect { }
    public interface IIfcPropertySetDefinitionSelect { }
    public interface IIfcStyleAssignmentSelect { }
    public interface IIfcPresentationStyleSelect { }
    public interface IIfcSurfaceStyleElementSelect { }
    public interface IIfcColourOrFactor { }
    public interface IIfcTrimmingSelect { }

    public interface IIfcRoot : IPersistEntity {
        IfcGloballyUniqueId GlobalId { get; }
        IfcLabel? Name { get; }
        IfcText? Description { get; }
    }
    public interface IIfcObjectDefinition : IIfcRoot, IIfcDefinitionSelect {
        IEnumerable<IIfcRelAggregates> IsDecomposedBy { get; }
        IEnumerable<IIfcRelAssociates> HasAssociations { get; }
    }
    public interface IIfcObject : IIfcObjectDefinition {
        IfcLabel? ObjectType { get; }
        IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy { get; }
        IEnumerable<IIfcRelDefinesByType> IsTypedBy { get; }
    }
    public interface IIfcTypeObject : IIfcObjectDefinition {
        IEnumerable<IIfcPropertySetDefinitionSelect> HasPropertySets { get; }
    }
    public interface IIfcProduct : IIfcObject {
        IIfcProductRepresentation Representation { get; }
        IIfcSpatialElement IsContainedIn { get; }
    }
    public interface IIfcElement : IIfcProduct {
        IfcIdentifier? Tag { get; }
    }
    public interface IIfcSpatialElement : IIfcProduct {
        IfcLabel? LongName { get; }
    }
    public interface IIfcBuildingStorey : IIfcSpatialElement { }
    public interface IIfcWall : IIfcElement { }
    public interface IIfcSlab : IIfcElement { }
    public interface IIfcBeam : IIfcElement { }
    public interface IIfcColumn : IIfcElement { }
    public interface IIfcBuildingElementProxy : IIfcElement { }
    public interface IIfcFeatureElementSubtraction : IIfcElement { }
    public interface IIfcReinforcingBar : IIfcElement {
        IfcPositiveLengthMeasure? NominalDiameter { get; }
        IfcPositiveLengthMeasure? BarLength { get; }
    }

    public interface IIfcRelAggregates : IIfcRoot {
        IItemSet<IIfcObjectDefinition> RelatedObjects { get; }
    }
    public interface IIfcRelAssociates : IIfcRoot {
        IItemSet<IIfcDefinitionSelect> RelatedObjects { get; }
    }
    public interface IIfcRelAssociatesMaterial : IIfcRelAssociates {
        IIfcMaterialSelect RelatingMaterial { get; }
    }
    public interface IIfcRelDefinesByProperties : IIfcRoot {
        IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; }
    }
    public interface IIfcRelDefinesByType : IIfcRoot {
        IIfcTypeObject RelatingType { get; }
    }
    public interface IIfcRelVoidsElement : IIfcRoot {
        IIfcElement RelatingBuildingElement { get; }
        IIfcFeatureElementSubtraction RelatedOpeningElement { get; }
    }

    public interface IIfcPropertySet : IIfcRoot, IIfcPropertySetDefinitionSelect {
        IItemSet<IIfcProperty> HasProperties { get; }
    }
    public interface IIfcElementQuantity : IIfcRoot, IIfcPropertySetDefinitionSelect {
        IItemSet<IIfcPhysicalQuantity> Quantities { get; }
    }
    public interface IIfcProperty : IPersistEntity {
        IfcIdentifier Name { get; }
    }
    public interface IIfcPropertySingleValue : IIfcProperty {
        IIfcValue NominalValue { get; }
    }
    public interface IIfcPropertyBoundedValue : IIfcProperty {
        IIfcValue UpperBoundValue { get; }
        IIfcValue LowerBoundValue { get; }
        IIfcValue SetPointValue { get; }
    }
    public interface IIfcPropertyEnumeratedValue : IIfcProperty {
        IItemSet<IIfcValue> EnumerationValues { get; }
    }
    public interface IIfcPropertyListValue : IIfcProperty {
        IItemSet<IIfcValue> ListValues { get; }
    }
    public interface IIfcPropertyTableValue : IIfcProperty {
        IItemSet<IIfcValue> DefiningValues { get; }
        IItemSet<IIfcValue> DefinedValues { get; }
    }
    public interface IIfcComplexProperty : IIfcProperty {
        IfcIdentifier UsageName { get; }
        IItemSet<IIfcProperty> HasProperties { get; }
    }
    public interface IIfcPhysicalQuantity : IPersistEntity {
        IfcLabel Name { get; }
    }
    public interface IIfcQuantityLength : IIfcPhysicalQuantity { IfcLengthMeasure LengthValue { get; } }
    public interface IIfcQuantityArea : IIfcPhysicalQuantity { IfcAreaMeasure AreaValue { get; } }
    public interface IIfcQuantityVolume : IIfcPhysicalQuantity { IfcVolumeMeasure VolumeValue { get; } }
    public interface IIfcQuantityCount : IIfcPhysicalQuantity { IfcCountMeasure CountValue { get; } }
    public interface IIfcQuantityWeight : IIfcPhysicalQuantity { IfcMassMeasure WeightValue { get; } }
    public interface IIfcQuantityTime : IIfcPhysicalQuantity { IfcTimeMeasure TimeValue { get; } }

    public interface IIfcProductRepresentation : IPersistEntity {
        IItemSet<IIfcRepresentation> Representations { get; }
    }
    public interface IIfcRepresentation : IPersistEntity {
        IfcLabel? RepresentationIdentifier { get; }
        IItemSet<IIfcRepresentationItem> Items { get; }
    }
    public interface IIfcShapeRepresentation : IIfcRepresentation { }
    public interface IIfcStyledRepresentation : IIfcRepresentation { }
    public interface IIfcRepresentationItem : IPersistEntity { }
    public interface IIfcRepresentationMap : IPersistEntity {
        IIfcRepresentation MappedRepresentation { get; }
    }
    public interface IIfcMappedItem : IIfcRepresentationItem {
        IIfcRepresentationMap MappingSource { get; }
        IIfcCartesianTransformationOperator MappingTarget { get; }
    }
    public interface IIfcCartesianTransformationOperator : IIfcRepresentationItem {
        IIfcCartesianPoint LocalOrigin { get; }
    }
    public interface IIfcCartesianPoint : IIfcRepresentationItem, IIfcTrimmingSelect {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
    public interface IIfcDirection : IIfcRepresentationItem {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
    public interface IIfcVector : IIfcRepresentationItem {
        IIfcDirection Orientation { get; }
    }
    public interface IIfcCurve : IIfcRepresentationItem { }
    public interface IIfcLine : IIfcCurve {
        IIfcCartesianPoint Pnt { get; }
        IIfcVector Dir { get; }
    }
    public interface IIfcPolyline : IIfcCurve {
        IItemSet<IIfcCartesianPoint> Points { get; }
    }
    public interface IIfcCompositeCurve : IIfcCurve {
        IItemSet<IIfcCompositeCurveSegment> Segments { get; }
    }
    public interface IIfcCompositeCurveSegment : IPersistEntity {
        IIfcCurve ParentCurve { get; }
    }
    public interface IIfcTrimmedCurve : IIfcCurve {
        IIfcCurve BasisCurve { get; }
        IItemSet<IIfcTrimmingSelect> Trim1 { get; }
        IItemSet<IIfcTrimmingSelect> Trim2 { get; }
        IfcBoolean SenseAgreement { get; }
    }
    public interface IIfcSweptDiskSolid : IIfcRepresentationItem {
        IIfcCurve Directrix { get; }
    }

    public interface IIfcStyledItem : IIfcRepresentationItem {
        IIfcRepresentationItem Item { get; }
        IItemSet<IIfcStyleAssignmentSelect> Styles { get; }
    }
    public interface IIfcPresentationStyleAssignment : IPersistEntity, IIfcStyleAssignmentSelect {
        IItemSet<IIfcPresentationStyleSelect> Styles { get; }
    }
    public interface IIfcPresentationStyle : IPersistEntity, IIfcPresentationStyleSelect, IIfcStyleAssignmentSelect {
        IfcLabel? Name { get; }
    }
    public interface IIfcSurfaceStyle : IIfcPresentationStyle {
        IItemSet<IIfcSurfaceStyleElementSelect> Styles { get; }
    }
    public interface IIfcSurfaceStyleShading : IPersistEntity, IIfcSurfaceStyleElementSelect {
        IIfcColourRgb SurfaceColour { get; }
        IfcNormalisedRatioMeasure? Transparency { get; }
    }
    public interface IIfcSurfaceStyleRendering : IIfcSurfaceStyleShading {
        IIfcColourOrFactor DiffuseColour { get; }
    }
    public interface IIfcColourRgb : IPersistEntity, IIfcColourOrFactor {
        IfcNormalisedRatioMeasure Red { get; }
        IfcNormalisedRatioMeasure Green { get; }
        IfcNormalisedRatioMeasure Blue { get; }
    }

    public interface IIfcMaterial : IPersistEntity, IIfcMaterialSelect {
        IfcLabel Name { get; }
    }
    public interface IIfcMaterialLayer : IPersistEntity, IIfcMaterialSelect {
        IIfcMaterial Material { get; }
    }
    public interface IIfcMaterialLayerSet : IPersistEntity, IIfcMaterialSelect {
        IItemSet<IIfcMaterialLayer> MaterialLayers { get; }
    }
    public interface IIfcMaterialLayerSetUsage : IPersistEntity, IIfcMaterialSelect {
        IIfcMaterialLayerSet ForLayerSet { get; }
    }
    public interface IIfcMaterialConstituentSet : IPersistEntity, IIfcMaterialSelect {
        IItemSet<IIfcMaterialConstituent> MaterialConstituents { get; }
    }
    public interface IIfcMaterialConstituent : IPersistEntity, IIfcMaterialSelect {
        IIfcMaterial Material { get; }
    }

    public interface IIfcOrganization : IPersistEntity {
        IfcLabel Name { get; }
        IfcText? Description { get; }
    }
    public interface IIfcApplication : IPersistEntity {
        IIfcOrganization ApplicationDeveloper { get; }
        IfcLabel Version { get; }
        IfcLabel ApplicationFullName { get; }
        IfcIdentifier ApplicationIdentifier { get; }
    }
}
