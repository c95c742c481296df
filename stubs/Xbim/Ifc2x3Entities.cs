// Stand-in for the Xbim toolkit (see Common.cs): the IFC2x3 entity classes that this project creates
// to add property sets to IFC2x3 models, with their STEP attributes in IFC2x3's order.
using System.Linq;
using Xbim.Common;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.UtilityResource;

namespace Xbim.Ifc2x3.Kernel {
    [Step("GlobalId", "OwnerHistory", "Name", "Description")]
    public abstract class IfcRoot : PersistEntity {
        public IfcGloballyUniqueId GlobalId { get; set; } = IfcGloballyUniqueId.FromGuid(System.Guid.NewGuid());
        /// <summary>
        /// Typed as the IFC4 owner history here, where Xbim's IFC2x3 IfcRoot holds the IFC2x3 one.
        /// </summary>
        public Xbim.Ifc4.UtilityResource.IfcOwnerHistory OwnerHistory { get; set; }
        public IfcLabel? Name { get; set; }
        public IfcText? Description { get; set; }
    }

    [Step("ObjectType")]
    public abstract class IfcObject : IfcRoot {
        public IfcLabel? ObjectType { get; set; }
    }

    public abstract class IfcPropertySetDefinition : IfcRoot { }

    [Step("HasProperties")]
    public class IfcPropertySet : IfcPropertySetDefinition {
        public IItemSet<IfcProperty> HasProperties { get; } = new ItemSet<IfcProperty>();
    }

    [Step("RelatedObjects", "RelatingPropertyDefinition")]
    public class IfcRelDefinesByProperties : IfcRoot {
        public IItemSet<IfcObject> RelatedObjects { get; } = new ItemSet<IfcObject>();
        public IfcPropertySetDefinition RelatingPropertyDefinition { get; set; }
    }
}

namespace Xbim.Ifc2x3.PropertyResource {
    [Step("Name", "Description")]
    public abstract class IfcProperty : PersistEntity {
        public IfcIdentifier Name { get; set; }
        public IfcText? Description { get; set; }
    }

    [Step("NominalValue", "Unit")]
    public class IfcPropertySingleValue : IfcProperty {
        public IfcValue NominalValue { get; set; }
    }
}
