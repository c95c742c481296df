/*
 * Groups a storey's walls, columns, beams, slabs, proxies and rebars, then flattens them, together
 * with composite-slab children and their openings, into one drawable list used for selection and
 * bounds. CalculateBounds must run after the element lists are filled, because
 * GetStandardCuttingPlane, CoverWithCutPlanes and GetBoundProperty read Bounds. CoverWithCutPlanes
 * starts from one standard plane and keeps adding planes through wall openings that no plane
 * passes through yet. ToTreeView and GetProperties present the same data as a tree and a property
 * list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using BIMModule.Types;
using Xbim.Ifc4.Interfaces;
using BIMModule.Helpers;
using System.Linq;

namespace BIMModule.Models.IfcProductModels;

public class BuildingStorey : IfcNode
{
    /// <summary>
    /// Height above the storey's lowest point for the usual cut; the smaller offset below is used
    /// when the storey is too low for this one.
    /// </summary>
    const double standardCutPlaneOffset = 1.5;
    const double alternativeCutPlaneOffset = 0.1;

    public string LongName { get; internal set; }
    public List<Wall> Walls;
    public List<Column> Columns;
    public List<Beam> Beams;
    public List<Slab> Slabs;
    public List<BuildingElementProxy> BuildingElementProxies;
    public List<ReBar> Reinforcement;
    /// <summary>
    /// Filled only by CalculateBounds.
    /// </summary>
    public Geometry.Bounds3D Bounds;
    #region Constructor

    /// <summary>
    /// The cast throws an InvalidCastException if ifcObject is not an IIfcBuildingStorey; a missing
    /// long name becomes an empty string.
    /// </summary>
    public BuildingStorey(IIfcObject ifcObject) : base(ifcObject)
    {
        Walls = new List<Wall>();
        Columns = new List<Column>();
        Beams = new List<Beam>();
        Slabs = new List<Slab>();
        BuildingElementProxies = new List<BuildingElementProxy>();
        Reinforcement = new List<ReBar>();
        Bounds = new Geometry.Bounds3D();
        LongName = ((IIfcBuildingStorey)ifcObject).LongName ?? "";
    }
    #endregion

    /// <summary>
    /// Collects all DrawableIfcNode into one list for further processing
    /// </summary>
    /// <returns>Collection of all DrawableIfcNodes in the building storey including openings.</returns>
    public List<DrawableIfcNode> GetAllNodesWithRepresentation()
    {
        List<DrawableIfcNode> nodes = new();
        // Openings are gathered in a separate list and appended after the loop, because adding to
        // nodes while enumerating it would throw.
        List<Opening> openings = new List<Opening>();

        nodes.AddRange(Walls);
        nodes.AddRange(Columns);
        nodes.AddRange(Beams);
        nodes.AddRange(Slabs);
        nodes.AddRange(BuildingElementProxies);
        nodes.AddRange(Reinforcement);

        // Composite-slab children are added after all top-level elements, so the loop below also
        // collects their openings.
        foreach (var slab in Slabs)
        {
            if (slab is CompositeSlab composite)
            { 
                nodes.AddRange(composite.Children);
            }
        }

        // Openings of openings are not collected, because this loop runs before any opening is
        // added to nodes.
        foreach (DrawableIfcNode node in nodes)
        {
            if(node.Openings != null)
                openings.AddRange(node.Openings);
        }

        nodes.AddRange(openings);

        return nodes;
    }

    public Geometry.Plane GetStandardCuttingPlane()
    {
        // Example: Zmin 0 and Zmax 3 give a plane at 1.5; Zmin 0 and Zmax 1.2 give 0.1, since 1.5
        // would not lie below the top.
        if (Bounds.Zmin + standardCutPlaneOffset < Bounds.Zmax)
            return new Geometry.Plane(Geometry.Vector3.Up(), Bounds.Zmin + standardCutPlaneOffset);
        else
            return new Geometry.Plane(Geometry.Vector3.Up(), Bounds.Zmin + alternativeCutPlaneOffset);
    }

    public List<Geometry.Plane> CoverWithCutPlanes()
    {
        // The standard plane always comes first, even when no wall has openings and the loop never
        // runs.
        List<Geometry.Plane> result = new List<Geometry.Plane>() { GetStandardCuttingPlane() };
        var uncoveredOpenings = GetUncoveredOpenings(result);

        // Each pass adds a plane through the first uncovered opening, which must then count as
        // covered, so the list shrinks every pass. An opening with zero height has nothing to cut
        // and counts as covered.
        while (uncoveredOpenings.Any())
        {
            result.Add(GetAdditionalCuttingPlane(uncoveredOpenings));
            uncoveredOpenings = GetUncoveredOpenings(result);
        }
        return result;
    }

    public Geometry.Plane GetAdditionalCuttingPlane(List<Opening> uncoveredOpenings)
    {
        // Only the first uncovered opening is used per call; a plane through its middle may cover
        // others too, which the next GetUncoveredOpenings call drops.
        return GetCenterCutPlane(uncoveredOpenings.First());
    }


    public Geometry.Plane GetCenterCutPlane(DrawableIfcNode obj)
    {
        // D is the mid-height, e.g. Zmin 0.9 and Zmax 2.1 give 1.5; GetUncoveredOpenings compares
        // this same D directly with Z bounds.
        return new Geometry.Plane(Geometry.Vector3.Up(), obj.Bounds.Zmin + obj.Bounds.GetSizeZ() / 2d);
    }


    /// <summary>
    /// Only wall openings are checked, so openings on other elements never cause an extra plane. An
    /// opening counts as covered only when a plane's D lies strictly between its Zmin and Zmax, so
    /// a plane exactly at an edge does not cover it.
    /// </summary>
    private List<Opening> GetUncoveredOpenings(List<Geometry.Plane> cutPlanes)
    {
        List<Opening> openings = new();
        foreach (Wall wall in Walls)
        {
            if (wall.Openings != null && wall.Openings.Count > 0)
            {
                openings.AddRange(wall.Openings);
            }
        }

        // Removal happens on a copy so the list being iterated stays unchanged; removing an
        // opening that is already gone has no effect.
        List<Opening> result = new (openings);
        foreach (var cutPlane in cutPlanes)
        {
            foreach (Opening opening in openings)
            {
                if (cutPlane.D > opening.Bounds.Zmin && cutPlane.D < opening.Bounds.Zmax || opening.Bounds.GetSizeZ() <= 0)
                {
                    result.Remove(opening);
                }
            }
        }
        System.Diagnostics.Trace.WriteLine("GetUncoveredOpenings() result.Count: " + result.Count);
        return result;
    }

    /// <summary>
    /// Handles the 3D view to highlight every element that is on the building storey. Light alternative in comparison to NotifySelected.
    /// </summary>
    public override void HandleSelected()
    {
        // Openings and composite-slab children are highlighted along with the top-level elements.
        var nodes = GetAllNodesWithRepresentation();
        foreach (DrawableIfcNode node in nodes)
        {
            node.HandleSelected();
        }
    }

    /// <summary>
    /// Goes throug all DrawableIfcNode and defines min and max for Bounds. Should be called after all DrawableIfcNodes are added.
    /// </summary>
    public void CalculateBounds()
    {
        // Bounds only ever widen here, so calling this again or removing elements later never
        // shrinks them; openings and composite-slab children count as well.
        List<DrawableIfcNode> nodes = GetAllNodesWithRepresentation();
        foreach (DrawableIfcNode node in nodes)
        {
            if (node.Bounds.Xmin < Bounds.Xmin)
                Bounds.Xmin = node.Bounds.Xmin;
            if (node.Bounds.Xmax > Bounds.Xmax)
                Bounds.Xmax = node.Bounds.Xmax;
            if (node.Bounds.Ymin < Bounds.Ymin)
                Bounds.Ymin = node.Bounds.Ymin;
            if(node.Bounds.Ymax > Bounds.Ymax)
                Bounds.Ymax = node.Bounds.Ymax;
            if (node.Bounds.Zmin < Bounds.Zmin)
                Bounds.Zmin = node.Bounds.Zmin;
            if (node.Bounds.Zmax > Bounds.Zmax)
                Bounds.Zmax = node.Bounds.Zmax;
        }
    }

    #region TreeView Handling
    public override TreeViewItem ToTreeView()
    {
        TreeViewItem item = new TreeViewItem();
        item.Header = Name;
        // The storey item carries the object itself, while each group item below carries a string
        // tag built from the storey label and the group name.
        item.Tag = this;

        // Groups appear in this order: reinforcement, walls, columns, beams, slabs, proxies; an
        // empty collection produces no group.
        if (Reinforcement != null && Reinforcement.Count > 0)
        {
            TreeViewItem rebars = new TreeViewItem();
            rebars.Header = "Reinforcement";
            rebars.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_reinforcement";
            foreach (ReBar rebar in Reinforcement)
            {
                rebars.Items.Add(rebar.ToTreeView());
            }
            item.Items.Add(rebars);
        }

        if (Walls.Count > 0)
        {
            TreeViewItem wallItem = new TreeViewItem();
            wallItem.Header = "Walls";
            wallItem.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_walls";
            foreach (Wall wall in Walls)
            {
                wallItem.Items.Add(wall.ToTreeView());
            }
            item.Items.Add(wallItem);
        }
        if (Columns.Count > 0)
        {
            TreeViewItem columnItem = new TreeViewItem();
            columnItem.Header = "Columns";
            columnItem.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_columns";
            foreach (Column column in Columns)
            {
                columnItem.Items.Add(column.ToTreeView());
            }
            item.Items.Add(columnItem);
        }
        if (Beams.Count > 0)
        {
            TreeViewItem beamItem = new TreeViewItem();
            beamItem.Header = "Beams";
            beamItem.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_beams";
            foreach (Beam beam in Beams)
            {
                beamItem.Items.Add(beam.ToTreeView());
            }
            item.Items.Add(beamItem);
        }
        if (Slabs.Count > 0)
        {
            TreeViewItem slabItem = new TreeViewItem();
            slabItem.Header = "Slabs";
            slabItem.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_slabs";
            foreach (Slab slab in Slabs)
            {
                slabItem.Items.Add(slab.ToTreeView());
            }
            item.Items.Add(slabItem);
        }
        if (BuildingElementProxies.Count > 0)
        {
            TreeViewItem proxyItem = new TreeViewItem();
            proxyItem.Header = "BuildingElementProxies";
            proxyItem.Tag = "bsRoot_" + IfcProductLabel.ToString() + "_proxies";
            foreach (BuildingElementProxy proxy in BuildingElementProxies)
            {
                proxyItem.Items.Add(proxy.ToTreeView());
            }
            item.Items.Add(proxyItem);
        }
        return item;
    }
    #endregion

    public IfcProperty GetBoundProperty()
    {
        // X, Y and Z give the minimum corner, and Width, Length and Height give the extents along
        // X, Y and Z; e.g. Xmin 2 and Xmax 10 give Width 8. Numbers are formatted with the current
        // culture.
        IfcProperty result = new IfcProperty(this, "Bounds", "", IfcProperty.PropertySource.AutoGenerated, false);
        result.AddChild(new IfcProperty(this, "X", Bounds.Xmin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
        result.AddChild(new IfcProperty(this, "Y", Bounds.Ymin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
        result.AddChild(new IfcProperty(this, "Z", Bounds.Zmin.ToString(), IfcProperty.PropertySource.AutoGenerated, false));
        result.AddChild(new IfcProperty(this, "Width", (Bounds.Xmax - Bounds.Xmin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));
        result.AddChild(new IfcProperty(this, "Length", (Bounds.Ymax - Bounds.Ymin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));
        result.AddChild(new IfcProperty(this, "Height", (Bounds.Zmax - Bounds.Zmin).ToString(), IfcProperty.PropertySource.AutoGenerated, false));

        return result;
    }

    public override List<IfcProperty> GetProperties()
    {
        // The Bounds group is appended last, after the class and IFC type are inserted, and shows
        // whatever CalculateBounds last produced.
        List<IfcProperty> result = base.GetProperties();
        InsertElementClassAndIfcType(result, "BuildingStorey");
        result.Add(GetBoundProperty());
        return result;
    }


}
