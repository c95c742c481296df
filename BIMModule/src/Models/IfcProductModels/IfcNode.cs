using BIMModule.Helpers;
using BIMModule.Types;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Tables;
using netDxf.Entities;
using Xbim.Ifc4.Interfaces;
using System.Windows.Controls;
using System.Diagnostics;




namespace BIMModule.Models.IfcProductModels
{
    public class IfcNode
    {
        // Device label (id)
        public int IfcProductLabel { get; private set; }
        public string Name { get; private set; }
        public string GlobalID { get; private set; }

        //Name of the related Ifc type object, or its entity type name (e.g. IfcWallType) when the type object has no name
        public string IfcTypeName { get; private set; }

        private bool _visible;

        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // The event fires only on an actual change, so assigning the same value is silent.
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Used in IfmViewer3d.cs when it receives the event VisibleChanged and a "self-assignment" would fire VisibleChanged
        /// leading to a deadlock.
        /// Hence, VisibleChanged needs to be "circuit breaking".
        /// </summary>
        /// <param name="value"></param>
        public void SetVisibleWithoutChangeNotification(bool value)
        {
            // Writes the field directly so no VisibleChanged is raised.
            _visible = value;
        }

        //property sets, each holding its sub properties as children
        public List<IfcProperty> PropertySets;

        public IfcNode(IIfcObject ifcObject)
        {
            this.IfcProductLabel = ifcObject.EntityLabel;
            // Default name is the runtime class name, kept when the IFC object carries no name.
            this.Name = this.GetType().ToString();
            if (ifcObject.Name.HasValue) {
                var ifcName = ifcObject.Name;
                if (ifcName != null)
                {
                    this.Name = ifcName.Value;
                }
            }
            this.GlobalID = ifcObject.GlobalId.ToString();
            IfcTypeName = GetIfcTypeName(ifcObject);
            // The loader receives this node before Visible is set, so it sees the default false
            // value.
            this.PropertySets = IfcPropertyLoader.LoadPropertySets(ifcObject, this);
            this.Visible = true;
        }

        public static string GetIfcTypeName(IIfcObject ifcObject)
        {
            // Only the first type relation is used; null is returned when the object has no
            // related type.
            var relType = ifcObject.IsTypedBy.FirstOrDefault();
            if (relType?.RelatingType == null)
                return null;
            var typeName = relType.RelatingType.Name;
            if (typeName.HasValue && !string.IsNullOrEmpty(typeName.Value)) {
                return typeName.Value;
            }
            // Falls back to the entity type name when the type object's name is missing or empty.
            return relType.RelatingType.ExpressType.ExpressName;
        }

        public virtual string GetTypeStr()
        {
            if (this is BuildingStorey)
                return "BuildingStorey";
            return "IfcNode";
        }

        public virtual EntityObject ToDxf() => null;

        /// <summary>
        /// Add extended data (to be shown in AutoCad when a DXF file is imported) containing the IfcNode's header (base Ifc) properties..
        /// </summary>
        /// <param name="dxfObject"></param>
        public void addPropertiesToDxf(EntityObject dxfObject)
        {
            if (this.PropertySets == null)
                return;

            foreach (var ifcProp in this.PropertySets) {
                addExtendedData(dxfObject, ifcProp);
            }
        }
        /// <summary>
        /// Create a  OBRANEX dxf X registry (groups all sub properties under the specified name (IfcProperty propertySet).
        /// </summary>
        /// <param name="to">The DXF entity to which the extended data is attached.</param>
        /// <param name="propertySet">Root <see cref="IfcProperty"/> whose leaf children are emitted.</param>
        protected void addExtendedData(EntityObject to, IfcProperty propertySet)
        {
            if (propertySet.Children == null || propertySet.Children.Count == 0)
                return;
            var xdataRecords = new List<XDataRecord>();

            foreach (var prop in propertySet.Children)
                AppendPropertyToDxfRecords(xdataRecords, prop, prop.PropertyName);

            // Sets whose leaves are all empty or "null" get no registry at all rather than a
            // header with zero pairs.
            if (xdataRecords.Count == 0)
                return;

            ApplicationRegistry xDataName = new ApplicationRegistry(GetDxfPropertySetRegistryName(propertySet));
            XData xData = new XData(xDataName);
            // Each property contributes a name record and a value record, so the pair count is
            // half the list; e.g. 6 records give 3. The count goes first so readers know how many
            // pairs follow.
            int xDataCount = xdataRecords.Count / 2;
            xData.XDataRecord.Add(new XDataRecord(XDataCode.Int32, xDataCount));

            xData.XDataRecord.AddRange(xdataRecords);
            to.XData.Add(xData);
        }

        /// <summary>
        /// Ifc property names for pre-selection property sets end with "(from type)".
        /// DXF registry names are more readable (and required by LORREVEX BIM convention) without this suffix.
        /// </summary>
        public static string GetDxfPropertySetRegistryName(IfcProperty propertySet)
        {
            var name = propertySet.PropertyName;
            const string suffix = " (from type)";
            if (name.EndsWith(suffix, StringComparison.Ordinal))
                return name.Substring(0, name.Length - suffix.Length);
            return name;
        }

        private static void AppendPropertyToDxfRecords(List<XDataRecord> records, IfcProperty prop, string namePrefix)
        {
            // Nested properties are flattened into dotted names, e.g. a child "Width" under
            // "Dimensions" is written as "Dimensions.Width"; only leaves produce records.
            if (prop.Children != null && prop.Children.Count > 0)
            {
                foreach (var child in prop.Children)
                {
                    string childPrefix = string.IsNullOrEmpty(namePrefix)
                        ? child.PropertyName
                        : namePrefix + "." + child.PropertyName;
                    AppendPropertyToDxfRecords(records, child, childPrefix);
                }

                return;
            }

            var value = prop.PropertyValue;
            // Empty values and the literal text "null" are skipped entirely, with no name record
            // either.
            if (string.IsNullOrEmpty(value) || value == "null")
                return;

            // The name record is added only after the value passes the empty check, which keeps
            // records in name/value pairs.
            records.Add(new XDataRecord(XDataCode.String, namePrefix));
            // Integer parsing is tried before double so "12" becomes Int32 and only "12.5" becomes
            // Real; invariant culture makes "12.5" parse the same on every machine locale.
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
                records.Add(new XDataRecord(XDataCode.Int32, intValue));
            else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dblValue))
                records.Add(new XDataRecord(XDataCode.Real, dblValue));
            else
                records.Add(new XDataRecord(XDataCode.String, value));
        }

        public static void AppendNamedXDataRecord(List<XDataRecord> records, string name, object value)
        {
            records.Add(new XDataRecord(XDataCode.String, name));
            // Only int, double and float map to numeric codes; any other type, including null, is
            // written as a string, null as an empty string.
            switch (value)
            {
                case int intValue:
                    records.Add(new XDataRecord(XDataCode.Int32, intValue));
                    break;
                case double dblValue:
                    records.Add(new XDataRecord(XDataCode.Real, dblValue));
                    break;
                case float fltValue:
                    records.Add(new XDataRecord(XDataCode.Real, (double)fltValue));
                    break;
                default:
                    records.Add(new XDataRecord(XDataCode.String, value?.ToString() ?? string.Empty));
                    break;
            }
        }

        public static List<XDataRecord> BuildReinforcingBarStdPropsRecords(double nominalDiameter, double barLength, string name, string objectType)
        {
            var records = new List<XDataRecord>();
            AppendNamedXDataRecord(records, "NominalDiameter", nominalDiameter);
            AppendNamedXDataRecord(records, "BarLength", barLength);
            AppendNamedXDataRecord(records, "Name", name);
            // ObjectType is optional, so the record list holds 6 or 8 entries.
            if (!string.IsNullOrEmpty(objectType))
                AppendNamedXDataRecord(records, "ObjectType", objectType);
            return records;
        }

        public override string ToString()
        {
            return "Name: " + this.Name + " :: IfcProductLabel: " + this.IfcProductLabel;
        }

        /// <summary>
        /// Converts the IfcNode to a TreeViewItem for display in a TreeView control.
        /// The TreeViewItem will have the node's name as its header.
        /// </summary>
        /// <returns></returns>
        public virtual TreeViewItem ToTreeView()
        {
            TreeViewItem node = new();
            node.Header = this.Name;
            node.Tag = this;
            return node;
        }

        /// <summary>
        /// Inserts "Element class" (family name) at pinned position 1 and IFC type name at position 2.
        /// </summary>
        protected void InsertElementClassAndIfcType(List<IfcProperty> properties, string elementClass)
        {
            // Position 1 sits after "Name", so the properties list must already hold at least one
            // entry or Insert throws. "IFC type" is inserted only when a type name exists, which
            // leaves later positions shifted by one or two.
            properties.Insert(1, new IfcProperty(this, "Element class", elementClass, IfcProperty.PropertySource.AutoGenerated));
            if (!string.IsNullOrEmpty(IfcTypeName))
                properties.Insert(2, new IfcProperty(this, "IFC type", IfcTypeName, IfcProperty.PropertySource.AutoGenerated));
        }

        public virtual List<IfcProperty> GetProperties()
        {
            List<IfcProperty> properties = new();
            properties.Add(new IfcProperty(this, "Name", this.Name, IfcProperty.PropertySource.AutoGenerated));
            properties.Add(new IfcProperty(this, "IfcProductLabel", this.IfcProductLabel.ToString(), IfcProperty.PropertySource.AutoGenerated));
            properties.Add(new IfcProperty(this, "Global ID", this.GlobalID, IfcProperty.PropertySource.AutoGenerated));
            // Property sets follow the three generated entries, keeping Name at index 0 for the
            // inserts that subclasses make.
            if (PropertySets != null)
                properties.AddRange(this.PropertySets);
            return properties;
        } 

        public void AddPropertySet(IfcProperty propertySet)
        {
            // The list is created lazily, since the loader may leave it null.
            if (this.PropertySets == null)
            {
                this.PropertySets = new List<IfcProperty>();
            }
            this.PropertySets.Add(propertySet);
        }


        internal void debugPrint()
        {
            Trace.WriteLine(Name + "\n" + this.IfcProductLabel);
        }

        #region selection and highlight
        /// <summary>
        /// Handle this node being selected
        /// </summary>
        public virtual void HandleSelected()
        {
        }

        /// <summary>
        /// Handle the mouse hovering over this node
        /// </summary>
        public virtual void HandleMouseOver()
        {
        }
        /// <summary>
        /// Restore the element to its original state when the selection is removed, 
        /// i.e. the user selected another node after selecting this node.
        /// </summary>
        public virtual void HandleDeselected()
        {
        }

        #endregion

        internal void RemoveProperty(IfcProperty property)
        {
            if(PropertySets == null) return;
            // A top-level set is removed directly; otherwise it is removed from every set holding
            // it as a direct child. Deeper descendants are not searched.
            if (PropertySets.Contains(property))
            {
                PropertySets.Remove(property);
            } else
            {
                foreach (IfcProperty ifcProperty in PropertySets)
                {
                    if(ifcProperty.Children != null && ifcProperty.Children.Contains(property))
                    {
                        ifcProperty.Children.Remove(property);                    
                    }
                }
            }
        }
    }
}
