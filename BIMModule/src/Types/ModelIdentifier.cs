using BIMModule.Models.IfcProductModels;
using BIMModule.ViewModels;
using BIMModule.ViewModels.TreeItem;
using System.Windows;

namespace BIMModule.Types
{
    /// <summary>
    /// Class used to connect a drawable IFC object <see cref="DrawableIfcNode"/> with
    /// it's node id. This is needed when selecting a model group inside a viewport/scene. 
    /// When selecting a model group inside a viewport scene the model group id can be found.
    /// However if the object is multiple nested model groups deep, we need remember which id
    /// the root model group has, to be able to select this specific model group in the <see cref="ModelTreeView"/>.
    /// </summary>
    internal class ModelIdentifier
    {
        public DrawableIfcNode Node { get; set; }
        /// <summary>
        /// Id of the outermost model group, used to select the matching tree entry.
        /// </summary>
        public string Id { get; set; }

        public ModelIdentifier(DrawableIfcNode node, string id)
        {
            this.Node = node;
            this.Id = id;
        }
    }
}
