/*
 * Holds, as one serializable value, the figures for costing a pipe trench: a cost item and pipe
 * resource with quantities, four numbered bedding layers with volume and weight resources,
 * elevations, conversions and compactions, the trench geometry, and waste, swell and neat-line
 * settings. Being a struct, it is copied on assignment or when passed by value, so edits to a copy
 * do not reach the original.
 */
using System;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UtilityServices;
using TalvoNix;

namespace TalvoNix.CostItemServices
{
    [Serializable()]
    public struct TrenchData
    {
        /// <summary>
        /// Every field is public and mutable; a default or new TrenchData() starts with Guid.Empty
        /// GUIDs, zero doubles and false flags.
        /// </summary>
        public System.Guid CostItemUID;
        public System.Boolean SetCostItemQuantity;
        public System.Double CostItemQuantity;
        public System.Guid PipeResourceUID;
        public System.Double PipeResourceQuantity;

        /// <summary>
        /// Bedding layers 1 to 4 each repeat the same four fields; the elevation, conversion and
        /// compaction groups below use the same numbering.
        /// </summary>
        public System.Guid Bedding1VolumeResourceUID;
        public System.Double Bedding1VolumeResourceQuantity;
        public System.Guid Bedding1WeightResourceUID;
        public System.Double Bedding1WeightResourceQuantity;

        public System.Guid Bedding2VolumeResourceUID;
        public System.Double Bedding2VolumeResourceQuantity;
        public System.Guid Bedding2WeightResourceUID;
        public System.Double Bedding2WeightResourceQuantity;

        public System.Guid Bedding3VolumeResourceUID;
        public System.Double Bedding3VolumeResourceQuantity;
        public System.Guid Bedding3WeightResourceUID;
        public System.Double Bedding3WeightResourceQuantity;

        public System.Guid Bedding4VolumeResourceUID;
        public System.Double Bedding4VolumeResourceQuantity;
        public System.Guid Bedding4WeightResourceUID;
        public System.Double Bedding4WeightResourceQuantity;

        public System.Double Bedding1Elevation;
        public System.Double Bedding2Elevation;
        public System.Double Bedding3Elevation;
        public System.Double Bedding4Elevation;

        public System.Double TrenchLength;
        public System.Double PipeDepth;
        public System.Double PipeDiameter;
        public System.Double TrenchDepth;
        public System.Double TrenchWidth;
        public System.Double TrenchSlope;
        public System.Double HingeElevation;

        public System.Double Bedding1Conversion;
        public System.Double Bedding2Conversion;
        public System.Double Bedding3Conversion;
        public System.Double Bedding4Conversion;

        public System.Double Bedding1Compaction;
        public System.Double Bedding2Compaction;
        public System.Double Bedding3Compaction;
        public System.Double Bedding4Compaction;

        public System.Double WasteFactor;
        public System.Boolean ScaleToFit;
        public System.Double SwellFactor;

        /// <summary>
        /// Each quantity here is followed by its own paired Use flag.
        /// </summary>
        public System.Double CostItemNeatLineQuantity;
        public System.Boolean UseNeatLineQuantity;
        public System.Double CostItemWithSwellQuantity;
        public System.Boolean UseWithSwellQuantity;
    }
}
