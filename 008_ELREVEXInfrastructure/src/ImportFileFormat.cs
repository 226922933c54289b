/*
 * Defines the known import formats as shared static instances, each with a display name and a type
 * grouping. Formats exposes them as a lazily built list that can be replaced.
 */
using System.Collections.Generic;
using Prism.Commands;

namespace ELREVEX.Infrastructure
{
    public class ImportFileFormat
    {
        /// <summary>
        /// These instances are created once, so every list built by GetFormats holds the same
        /// objects. Setting a property on one is seen through all of them.
        /// </summary>
        public static ImportFileFormat Mag { get; } = new() { Name = "Mag", Type = "Mag" };
        public static ImportFileFormat Sentinel { get; } = new() { Name = "Sentinel", Type = "BaseStation"};
        public static ImportFileFormat IntermagnetObservatory { get; } = new() { Name = "IntermagnetObservatory", Type = "BaseStation" };
        public static ImportFileFormat IverAuv { get; } = new() { Name = "Iver", Type = "AUV" };
        public static ImportFileFormat GaviaAuv { get; } = new() { Name = "Gavia", Type = "AUV" };
        public static ImportFileFormat GuideLine { get; } = new() { Name = "GuideLine", Type = "GeoPlot" };

        private static List<ImportFileFormat> formats;
        public CompositeCommand ImportCommand { get; set; }
        public CompositeCommand CancelCommand { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool ExpectHeader { get; set; } = false;
        public bool IsCommaSeparated { get; set; }

        public static List<ImportFileFormat> Formats
        {
            // The list is built on first read. Assigning null makes the next read rebuild the
            // default list.
            get => formats ??= GetFormats();
            set => formats = value;
        }

        public static List<ImportFileFormat> GetFormats()
        {
            // Each call returns a new list, but it holds the shared static instances in this fixed
            // order.
            return new List<ImportFileFormat>
                       {
                           Mag,
                           Sentinel,
                           IntermagnetObservatory,
                           IverAuv,
                           GaviaAuv,
                           GuideLine
                       };
        }

        public override string ToString()
        {
            // Returns Name, so lists and combo boxes showing a format display its name.
            return Name;
        }
    }
}
