/*
 * Wraps an IFC column as a visible drawable node that takes its color from the model when
 * ReadObjectColor succeeds, falls back to a fixed column color otherwise, and reports itself as
 * "Column" in properties and type strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using BIMModule.Types;
using Xbim.Ifc4.Interfaces;
using BIMModule.Helpers;
using Geometry;

namespace BIMModule.Models.IfcProductModels;

public class Column : DrawableIfcNode
{
    public Column(IIfcColumn column) : base(column)
    {
        Visible = true;
        if (!ReadObjectColor(column))
            ObjectColor = ObraNexColors.ColumnColor;
    }

    public override List<IfcProperty> GetProperties()
    {
        List<IfcProperty> result = base.GetProperties();
        InsertElementClassAndIfcType(result, "Column");
        return result;
    }

    public override string GetTypeStr()
    {
        return "Column";
    }

}
