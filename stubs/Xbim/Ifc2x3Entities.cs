// Stand-in for the Xbim toolkit (see Common.cs): the IFC2x3 entity classes that this project creates
// to add property sets to IFC2x3 models.
using System.Linq;
using Xbim.Common;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.UtilityResource;

namespace Xbim.Ifc2x3.Kernel {
    public abstract class IfcRoot : PersistEntity {
        public IfcGloballyUniqueId GlobalId { get; set; } = IfcGloballyUniqueId.FromGuid(System.Guid.NewGuid());
        public IfcLabel? Name { get; set; }
        public IfcText? Description { get; set; }
    }

    public abstract class IfcObject : IfcRoot {
        public IfcLabel? ObjectType { get; set; }
    }

    public abstract class IfcPropertySetDefinition : IfcRoot { }

    public class IfcPropertySet : IfcPropertySetDefinition {
        public IItemSet<IfcProperty> HasProperties { get; } = new ItemSet<IfcProperty>();
    }

    public class IfcRelDefinesByProperties : IfcRoot {
        public IItemSet<IfcObject> RelatedObjects { get; } = new ItemSet<IfcObject>();
        public IfcPropertySetDefinition RelatingPropertyDefinition { get; set; }
    }
}

namespace Xbim.Ifc2x3.PropertyResource {
    public abstract class IfcProperty : PersistEntity {
        public IfcIdentifier Name { get; set; }
        public IfcText? Description { get; set; }
    }

    public class IfcPropertySingleValue : IfcProperty {
        public IfcValue NominalValue { get; set; }
    }
}
