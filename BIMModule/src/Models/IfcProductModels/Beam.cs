using BIMModule.Types;
using System.Collections.Generic;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Models.IfcProductModels
{
  /// <summary>
  /// Represents a drawable Beam element from the IFC model.
  /// </summary>
  public class Beam : DrawableIfcNode
  {
    /// <summary>
    /// Visibility is set before the colour is read from the IFC element. The parameter is a beam
    /// even though it is named wall.
    /// </summary>
    public Beam(IIfcBeam wall) : base(wall)
    {
      Visible = true;
      ReadObjectColor(wall);
    }

    /// <summary>
    /// Overrides the base GetProperties method to include beam-specific properties.
    /// </summary>
    /// <returns>List of IfcProperty objects with beam properties</returns>
    public override List<IfcProperty> GetProperties()
    {
      var properties = base.GetProperties();
      // The element class and IFC type entries are added on top of the base properties.
      InsertElementClassAndIfcType(properties, "Beam");
      return properties;
    }

    public override string GetTypeStr()
    {
      return "Beam";
    }
  }
}
