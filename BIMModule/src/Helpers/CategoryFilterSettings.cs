/*
 * Flags choosing which IFC element categories are shown, with a mapping from a drawable node's
 * type to its flag.
 */
using BIMModule.Models.IfcProductModels;

namespace BIMModule.Helpers
{
    /// <summary>
    /// Which IFC element categories are loaded into the 3D scene.
    /// </summary>
    public readonly struct CategoryFilterSettings
    {
        public bool DisplayWalls { get; init; }
        public bool DisplaySlabs { get; init; }
        public bool DisplayColumns { get; init; }
        public bool DisplayBeams { get; init; }
        public bool DisplayOpenings { get; init; }
        public bool DisplayRebars { get; init; }
        public bool DisplayProxies { get; init; }

        /// <summary>
        /// The first matching type wins, so a subclass of Wall, Slab or another listed type follows
        /// its base flag. Null and any other node type return true.
        /// </summary>
        public bool AllowsDrawable(DrawableIfcNode? node)
        {
            return node switch
            {
                Wall => DisplayWalls,
                Slab => DisplaySlabs,
                Column => DisplayColumns,
                Beam => DisplayBeams,
                ReBar => DisplayRebars,
                BuildingElementProxy => DisplayProxies,
                _ => true
            };
        }

        /// <summary>
        /// Unlike default(CategoryFilterSettings), which has every flag false, this preset enables
        /// every category except openings.
        /// </summary>
        public static CategoryFilterSettings Default { get; } = new()
        {
            DisplayWalls = true,
            DisplaySlabs = true,
            DisplayColumns = true,
            DisplayBeams = true,
            DisplayOpenings = false,
            DisplayRebars = true,
            DisplayProxies = true
        };
    }
}
