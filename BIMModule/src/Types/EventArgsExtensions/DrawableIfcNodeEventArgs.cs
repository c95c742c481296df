/*
 * Event arguments carrying one drawable IFC node, fixed at construction and read-only afterwards.
 */
using BIMModule.Models.IfcProductModels;
using System;

namespace BIMModule.Types.EventArgsExtensions
{
    public class DrawableIfcNodeEventArgs : EventArgs
    {
        public DrawableIfcNode Node { get; }

        public DrawableIfcNodeEventArgs(DrawableIfcNode node)
        {
            Node = node;
        }
    }
}
