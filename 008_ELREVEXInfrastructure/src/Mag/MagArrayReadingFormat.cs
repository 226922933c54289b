/*
 * Describes the data-string formats by id, name and description. Three shared instances are listed
 * in Formats, with Full as Default, and FromId maps a stored id back to one of them.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Infrastructure.Mag
{
    public class MagArrayReadingFormat
    {
        /// <summary>
        /// These ids are the keys FromId matches against.
        /// </summary>
        public const int NormalId = 0;
        public const int CompactId = 1;
        public const int Base64Id = 2;
        public static MagArrayReadingFormat Full = new MagArrayReadingFormat(NormalId, "Full", "Full data string");
        public static MagArrayReadingFormat Compact = new MagArrayReadingFormat(CompactId, "Compact", "Minimal data string");
        public static MagArrayReadingFormat Base64 = new MagArrayReadingFormat(Base64Id, "Base-64", "Compressed data string with fields in Base-64");
        /// <summary>
        /// Default refers to the same instance as Full. Static initializers run in textual order,
        /// so Full is set before Default reads it.
        /// </summary>
        public static MagArrayReadingFormat Default = Full;
        public static List<MagArrayReadingFormat> Formats = new List<MagArrayReadingFormat>() { Full, Compact, Base64 };

        public static MagArrayReadingFormat FromId(int id)
        {
            // Unknown ids fall back to Default, so FromId(7) returns Full. The fields are public
            // and mutable, so reassigning Default or editing Formats changes this result.
            return Formats.FirstOrDefault(f => f.Id == id) ?? Default;
        }

        public MagArrayReadingFormat()
        {
        }

        public MagArrayReadingFormat(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
