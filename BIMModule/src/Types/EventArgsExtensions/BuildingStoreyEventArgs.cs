/*
 * Event arguments carrying one building storey, set once in the constructor and read-only to
 * handlers.
 */
using BIMModule.Models.IfcProductModels;
using System;

namespace BIMModule.Types.EventArgsExtensions
{
    public class BuildingStoreyEventArgs : EventArgs
    {
        public BuildingStorey BuildingStorey { get; }

        public BuildingStoreyEventArgs(BuildingStorey buildingStorey)
        {
            BuildingStorey = buildingStorey;
        }
    }
}
