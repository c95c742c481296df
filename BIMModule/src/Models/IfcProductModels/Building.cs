/*
 * Holds a loaded building's storeys and a flat set of their drawable nodes, switches which
 * elements and openings are visible, and builds a case-insensitive catalog of property sets,
 * property names, value types and distinct values for filtering. SetChildren must run after
 * BuildingStoreys is filled, because Children feeds the visibility switches, edge collection,
 * label lookup, plane intersection and the catalog. BuildPropertySetCatalog walks storeys,
 * children and their openings, then replaces the lookup fields that the Get methods read; until it
 * runs, those methods return empty lists or Unknown. CalculateBounds widens Bounds from the
 * storeys and sends the center to the cutting-plane view model.
 */
using BIMModule.Helpers;
using BIMModule.Types;
using BIMModule.Types.EventArgsExtensions;
using BIMModule.ViewModels;
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Windows.Media.Media3D;
using Xbim.Ifc4.Interfaces;


namespace BIMModule.Models.IfcProductModels
{
	public class Building
	{
		#region Public Fields
		public List<BuildingStorey> BuildingStoreys;
		public Vector3 WorldOriginOffset { get; internal set; }
		public bool Visible;
		public event EventHandler<MessageEventArgs> RequestWriteToTrace;

		/// <summary>
		/// Only ever widened by CalculateBounds, which compares against the current values, so any
		/// extent set earlier is kept.
		/// </summary>
		public Bounds3D Bounds = new Bounds3D();

		/// <summary>
		/// Unique IfcProperty set names found in the loaded model.
		/// </summary>
		public IReadOnlyList<string> AvailablePropertySetNames { get; private set; } = Array.Empty<string>();

		/// <summary>
		/// IfcProperty names available directly on IfcNode.Properties.
		/// </summary>
		public IReadOnlyList<string> RootPropertyNames { get; private set; } = Array.Empty<string>();

		/// <summary>
		/// IfcProperty names grouped by IfcProperty set name.
		/// </summary>
		private Dictionary<string, IReadOnlyList<string>> _propertyNamesByPropertySet =
			new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Value type per composite key from GetPropertyValueTypeKey; root properties use an empty
		/// set name, so their key starts with the separator.
		/// </summary>
		private Dictionary<string, FilterPropertyValueType> _propertyValueTypes =
			new Dictionary<string, FilterPropertyValueType>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// IfcProperty values grouped by property set and property name.
		/// </summary>
		private Dictionary<string, IReadOnlyList<string>> _propertyValuesByProperty =
			new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);

		public IfcCreatorApp SourceApp;
		/// <summary>
		/// Flat set of drawable nodes gathered from every storey by SetChildren; most visibility,
		/// lookup and catalog methods iterate it rather than the storeys.
		/// </summary>
		public HashSet<DrawableIfcNode> Children;

		#endregion Public Fields

		#region Public Constructors

		public Building()
		{
			BuildingStoreys = new List<BuildingStorey>();
			Visible = true;
			SourceApp = IfcCreatorApp.Unknown;
			Children = new HashSet<DrawableIfcNode>();
		}

		#endregion Public Constructors

		#region Public Methods

		public void GenerateTree()
		{

		}

		internal void HandleShowOpeningsChecked(bool value)
		{
			foreach (var b in BuildingStoreys)
				ApplyOpeningsVisibilityForParentDrawableChecked(b, value);
		}    
		
		/// <summary>
		/// Passes every element list of the storey, reinforcement included, to the per-node
		/// overload.
		/// </summary>
		private static void ApplyOpeningsVisibilityForParentDrawableChecked(BuildingStorey storey, bool value)
		{
			foreach (var wall in storey.Walls)
				ApplyOpeningsVisibilityForParentDrawableChecked(wall, value);

			foreach (var column in storey.Columns)
				ApplyOpeningsVisibilityForParentDrawableChecked(column, value);

			foreach (var beam in storey.Beams)
				ApplyOpeningsVisibilityForParentDrawableChecked(beam, value);

			foreach (var slab in storey.Slabs)
				ApplyOpeningsVisibilityForParentDrawableChecked(slab, value);

			foreach (var proxy in storey.BuildingElementProxies)
				ApplyOpeningsVisibilityForParentDrawableChecked(proxy, value);

			foreach (var rebar in storey.Reinforcement)
				ApplyOpeningsVisibilityForParentDrawableChecked(rebar, value);
		}

		private static void ApplyOpeningsVisibilityForParentDrawableChecked(DrawableIfcNode drawable, bool value) // för open i allbodies => set to displayed
		{
			if (drawable.Openings == null) return;
			foreach (var opening in drawable.Openings)
			{
				// An opening is only changed while its parent is visible; openings of hidden
				// parents keep their previous state.
				if (drawable.Visible)
					opening.Visible = value; // opening ska bara visas om parent visas
			}
		}


		/// <summary>
		/// With value true, storeys are hidden, openings shown and all other children hidden; with
		/// false, the reverse.
		/// </summary>
		public void HandleShowOpeningsOnlyChecked(bool value)
		{
			foreach (var b in BuildingStoreys) b.Visible = !value;

			foreach (var b in Children)
			{
				if (b is Opening)
				{
					b.Visible = value;
				}
				else
				{
					b.Visible = !value;
				}
			}
		}    
		
		/// <summary>
		/// Non-openings are switched between their with-openings and without-openings models and
		/// forced visible; openings end up hidden whether value is true or false.
		/// </summary>
		public void HandleShowOpeningsExcludedChecked(bool value)
		{
			foreach (var b in Children)
			{
				if (b is not Opening)
				{
					if (value)
						b.SetDisplayedModel(b.mOpeningsExcluded);
					else
						b.SetDisplayedModel(b.mOpeningsIncluded);

					b.Visible = true;
				}
				else
				{
					b.Visible = false;
				}
			}
		}

		public List<ReBar> GetReinforcement()
		{
			return Children.OfType<ReBar>().ToList();
		}

		/// <summary>
		/// Linear scan over Children; the result follows the set's iteration order.
		/// </summary>
		public List<DrawableIfcNode> GetAllIntersectingNodes(Plane p)
		{
			var nodes = new List<DrawableIfcNode>();
			foreach (var child in Children)
			{
				if (child.hasInterSectionOnPlane(p))
					nodes.Add(child);
			}
			return nodes;
		}

		public void CalculateBounds()
		{
			// Each axis is compared separately, so the result is the box enclosing all storey
			// boxes, e.g. storeys spanning X 0..10 and 5..20 give X 0..20.
			foreach (var child in BuildingStoreys)
			{
				if (child.Bounds.Xmin < Bounds.Xmin)
					Bounds.Xmin = child.Bounds.Xmin;

				if (child.Bounds.Xmax > Bounds.Xmax)
					Bounds.Xmax = child.Bounds.Xmax;

				if (child.Bounds.Ymin < Bounds.Ymin )
					Bounds.Ymin = child.Bounds.Ymin;

				if (child.Bounds.Ymax > Bounds.Ymax)
					Bounds.Ymax = child.Bounds.Ymax;

				if (child.Bounds.Zmin < Bounds.Zmin)
					Bounds.Zmin = child.Bounds.Zmin;

				if (child.Bounds.Zmax > Bounds.Zmax)
					Bounds.Zmax = child.Bounds.Zmax;
			}
			// Side effect on the shared view model: the cutting-plane axis center follows the
			// building's center.
			ViewModelLocator.CuttingPlanesViewModel.AxisCenterPoint = Bounds.GetCenter();
		}

		public DrawableIfcNode GetDrawableNodeByProductLabel(int proudctLabel)
		{
			// Returns null when no child has the label; if several share it, which one is returned
			// depends on the set's order.
			return Children.FirstOrDefault(p => p.IfcProductLabel == proudctLabel);
		}

		public IfcNode GetIfcNodeByProductLabel(int productLabel)
		{
			// Storeys are checked first, since they are not in Children.
			foreach (var storey in BuildingStoreys)
			{
				if (storey.IfcProductLabel == productLabel)
					return storey;
			}

			return GetDrawableNodeByProductLabel(productLabel);
		}

		/// <summary>
		/// Rebuilds Children from scratch; a node returned more than once is stored once under the
		/// set's equality.
		/// </summary>
		internal void SetChildren()
		{
			if (Children != null)
				Children.Clear();
			else
				Children = new HashSet<DrawableIfcNode>();

			foreach (var storey in BuildingStoreys)
			{
				var nodes = storey.GetAllNodesWithRepresentation();
				foreach (var node in nodes)
				{
					Children.Add(node);
				}
			}
		}

		/// <summary>
		/// Collects into local sets first and assigns the public and private lookups only at the
		/// end, so readers never see a half-filled catalog.
		/// </summary>
		public void BuildPropertySetCatalog()
		{
			var propertySetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var rootPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var propertyNamesByKey = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
			var propertyValueTypes = new Dictionary<string, FilterPropertyValueType>(StringComparer.OrdinalIgnoreCase);
			var propertyValuesByKey = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

			foreach (var node in EnumeratePropertyNodes())
			{
				CollectPropertySetNames(node, propertySetNames);
				// Property-set entries also appear among GetProperties, so they are set aside here
				// to keep only plain root properties.
				var propertySetProperties = node.PropertySets != null
					? new HashSet<IfcProperty>(node.PropertySets)
					: new HashSet<IfcProperty>();

				foreach (var property in node.GetProperties())
				{
					// Skips set entries and unnamed properties; root keys use an empty set name.
					if (propertySetProperties.Contains(property) || string.IsNullOrWhiteSpace(property.PropertyName))
						continue;

					rootPropertyNames.Add(property.PropertyName);
					RegisterPropertyValueType(
						propertyValueTypes,
						string.Empty,
						property.PropertyName,
						FilterPropertyTypeResolver.ResolveRootProperty(property.PropertyName));
					RegisterPropertyValue(
						propertyValuesByKey,
						string.Empty,
						property.PropertyName,
						property.PropertyValue);
				}

				if (node.PropertySets == null)
					continue;

				foreach (var propertySet in node.PropertySets)
				{
					if (string.IsNullOrWhiteSpace(propertySet.PropertyName))
						continue;

					// A set is recorded even when it has no children, so it yields an empty name
					// list rather than no entry.
					if (!propertyNamesByKey.TryGetValue(propertySet.PropertyName, out var propertyNames))
					{
						propertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						propertyNamesByKey[propertySet.PropertyName] = propertyNames;
					}

					if (propertySet.Children == null)
						continue;

					foreach (var child in propertySet.Children)
					{
						// The child's own name starts the dotted path that nested levels extend.
						CollectPropertyNamesUnderSet(
							child,
							propertyNames,
							child.PropertyName,
							propertySet.PropertyName,
							propertyValueTypes,
							propertyValuesByKey);
					}
				}
			}


			AvailablePropertySetNames = propertySetNames
				.OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
				.ToList();

			RootPropertyNames = rootPropertyNames
				.OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
				.ToList();

			// Name and value lists are sorted case-insensitively; for names differing only by
			// case, the first spelling seen is kept.
			_propertyNamesByPropertySet = propertyNamesByKey.ToDictionary(
				kvp => kvp.Key,
				kvp => (IReadOnlyList<string>)kvp.Value
					.OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
					.ToList(),
				StringComparer.OrdinalIgnoreCase);

			_propertyValueTypes = propertyValueTypes;

			_propertyValuesByProperty = propertyValuesByKey.ToDictionary(
				kvp => kvp.Key,
				kvp => (IReadOnlyList<string>)kvp.Value
					.OrderBy(value => value, StringComparer.OrdinalIgnoreCase)
					.ToList(),
				StringComparer.OrdinalIgnoreCase);
		}

		public FilterPropertyValueType GetPropertyValueType(string propertySetName, string propertyName)
		{
			if (string.IsNullOrWhiteSpace(propertyName))
				return FilterPropertyValueType.Unknown;

			var key = GetPropertyValueTypeKey(propertySetName, propertyName);
			return _propertyValueTypes.TryGetValue(key, out var valueType)
				? valueType
				: FilterPropertyValueType.Unknown;
		}

		/// <summary>
		/// Returns property names for the selected property set.
		/// If no property set is selected, root IfcNode properties are returned.
		/// </summary>
		public IReadOnlyList<string> GetPropertyNamesForPropertySet(string propertySetName)
		{
			// A blank set name selects the root properties.
			if (string.IsNullOrWhiteSpace(propertySetName))
				return RootPropertyNames;

			return _propertyNamesByPropertySet.TryGetValue(propertySetName, out var propertyNames)
				? propertyNames
				: Array.Empty<string>();
		}

		public IReadOnlyList<string> GetPropertyValuesForProperty(string propertySetName, string propertyName)
		{
			if (string.IsNullOrWhiteSpace(propertyName))
				return Array.Empty<string>();

			var key = GetPropertyValueTypeKey(propertySetName, propertyName);
			return _propertyValuesByProperty.TryGetValue(key, out var values)
				? values
				: Array.Empty<string>();
		}

        #endregion Public Methods

        #region Private Methods

        private IEnumerable<IfcNode> EnumeratePropertyNodes()
		{
			// Yields lazily: storeys, then each child followed by its openings.
			foreach (var storey in BuildingStoreys)
				yield return storey;

			foreach (var node in Children)
			{
				yield return node;

				if (node.Openings == null)
					continue;

				foreach (var opening in node.Openings)
					yield return opening;
			}
		}

		private static void CollectPropertySetNames(IfcNode node, HashSet<string> names)
		{
			if (node.PropertySets == null)
				return;

			foreach (var propertySet in node.PropertySets)
			{
				if (!string.IsNullOrWhiteSpace(propertySet.PropertyName))
					names.Add(propertySet.PropertyName);
			}
		}

		private static void CollectPropertyNamesUnderSet(
			IfcProperty property,
			HashSet<string> names,
			string namePrefix,
			string propertySetName,
			Dictionary<string, FilterPropertyValueType> propertyValueTypes,
			Dictionary<string, HashSet<string>> propertyValuesByKey)
		{
			// Groups are not recorded themselves; only leaves are, under their full path, e.g. set
			// child "Dim" with leaf "Height" becomes "Dim.Height".
			if (property.Children != null && property.Children.Count > 0)
			{
				foreach (var child in property.Children)
				{
					// An empty prefix means the leaf name stands alone, without a leading dot.
					var nextPrefix = string.IsNullOrEmpty(namePrefix) ? child.PropertyName : namePrefix + "." + child.PropertyName;
					CollectPropertyNamesUnderSet(child, names, nextPrefix, propertySetName, propertyValueTypes, propertyValuesByKey);
				}
				return;
			}

			// Leaves with no usable path are dropped.
			if (string.IsNullOrWhiteSpace(namePrefix))
				return;

			names.Add(namePrefix);
			RegisterPropertyValueType(
				propertyValueTypes,
				propertySetName,
				namePrefix,
				FilterPropertyTypeResolver.Resolve(property));
			RegisterPropertyValue(
				propertyValuesByKey,
				propertySetName,
				namePrefix,
				property.PropertyValue);
		}

		private static void RegisterPropertyValueType(
			Dictionary<string, FilterPropertyValueType> propertyValueTypes,
			string propertySetName,
			string propertyName,
			FilterPropertyValueType valueType)
		{
			var key = GetPropertyValueTypeKey(propertySetName, propertyName);
			// A repeated key combines the earlier and new types through Merge instead of
			// overwriting.
			if (propertyValueTypes.TryGetValue(key, out var existingValueType))
			{
				propertyValueTypes[key] = FilterPropertyTypeResolver.Merge(existingValueType, valueType);
				return;
			}

			propertyValueTypes[key] = valueType;
		}

		private static void RegisterPropertyValue(
			Dictionary<string, HashSet<string>> propertyValuesByKey,
			string propertySetName,
			string propertyName,
			string? propertyValue)
		{
			// Blank names or values are not listed as filter choices.
			if (string.IsNullOrWhiteSpace(propertyName) || string.IsNullOrWhiteSpace(propertyValue))
				return;

			var key = GetPropertyValueTypeKey(propertySetName, propertyName);
			if (!propertyValuesByKey.TryGetValue(key, out var values))
			{
				values = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				propertyValuesByKey[key] = values;
			}

			values.Add(propertyValue);
		}

		/// <summary>
		/// Joins set and property name with the unit-separator character so that, e.g., "AB"+"C"
		/// and "A"+"BC" stay distinct; a null set name counts as empty.
		/// </summary>
		private static string GetPropertyValueTypeKey(string? propertySetName, string propertyName)
			=> (propertySetName ?? string.Empty) + "\u001F" + propertyName;

        public Point3DCollection GetEdges()
        {
			Point3DCollection allEdges = new Point3DCollection();

			// Only currently visible children contribute; points are appended node by node in set
			// order.
			var nodes = Children.Where(node => node.Visible).ToList();

			foreach (var node in nodes)
			{
				var edges = node.Edges;

				foreach (var p in edges)
				{
					allEdges.Add(p);
				}
			}

			return allEdges;
		}

		#endregion Private Methods
	}
}
