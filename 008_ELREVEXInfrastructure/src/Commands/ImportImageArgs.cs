/*
 * Describes one image import: its type, source path, an optional mask colour, an optional source
 * data file name and an untyped options object.
 */
using ELREVEX.Infrastructure.Geodesy;
using System;
using System.Windows.Media;

namespace ELREVEX.Infrastructure.Commands;

public class ImportImageArgs
{
    public GeoImageType ImageType { get; set; }
    public string FilePath { get; set; }
    public Nullable<Color> MaskColor { get; set; }
    public string? SourceDataFileName { get; set; }

    public object? Options { get; set; }
    /// <summary>
    /// Only valid for a geoimage
    /// </summary>
    public bool IsReplacement { get; set; }
}
