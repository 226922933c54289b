/*
 * Describes one kind of geo image by id, name, whether it carries data and its units, with lookup
 * by name into GeoImageTypes.All.
 */
using System.Diagnostics;

namespace ELREVEX.Infrastructure {
    [System.Serializable]
    [DebuggerDisplay("{Name}")]

    public struct GeoImageType {
        public int Id { readonly get; set; }
        public string Name { readonly get; set; }
        public bool HasData { readonly get; set; }
        public string Units { readonly get; set; } = "nT";

        public GeoImageType(int id, string name, bool hasData, string units)
        {
            Id = id;
            Name = name;
            HasData = hasData;
            Units = units;
        }

        /// <summary>
        /// Without a match, FirstOrDefault returns default(GeoImageType), with Id 0 and Name null,
        /// not GeoImageTypes.Unknown, which All omits anyway.
        /// </summary>
        public static GeoImageType GetByName(string geoImageTypeName) {
            return System.Linq.Enumerable.FirstOrDefault(GeoImageTypes.All, it => it.Name == geoImageTypeName);
        }

        /// <summary>
        /// Equals here is the struct's field-by-field comparison.
        /// </summary>
        public static bool operator == (GeoImageType git1, GeoImageType git2) {
            return git1.Equals(git2);
        }

        public static bool operator !=(GeoImageType git1, GeoImageType git2) {
            return !git1.Equals(git2);
        }
    }
}
