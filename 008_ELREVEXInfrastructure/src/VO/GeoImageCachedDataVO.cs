/*
 * Cached geo image data: source and refined GeoMatrix grids, a float mask, bounds, X/Y scale,
 * projection and creation time. It has no behaviour, and ExportOptions is untyped, so callers must
 * cast it.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure.VO;

public class GeoImageCachedDataVO
{
    public int Id { get; set; }
    public GeoImageType ImageType { get; set; }
    public GeoMatrix SourceData { get; set; }
    public GeoMatrix RefinedData { get; set; }
    public Matrix<float> Mask { get; set; }
    public GeoBounds Bounds { get; set; }
    public DateTime CreatedTime { get; set; }
    public double ScaleX { get; set; }
    public double ScaleY { get; set; }
    public ProjectionTypes ProjectionType { get; set; }
    public object ExportOptions { get; set; }
}
