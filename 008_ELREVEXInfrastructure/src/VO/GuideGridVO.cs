/*
 * Guide grid definition with spacing, start point, bearing, size and pivot, built from
 * GuideGridArgs or left empty. An Id of -1 means no grid, and NullGrid is the shared placeholder.
 * Clone returns a shallow copy.
 */
using System;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Infrastructure.VO;

public class GuideGridVO : ICloneable
{
    public const int NoGridId = -1;
    /// <summary>
    /// New grids keep NoGridId until an Id is assigned.
    /// </summary>
    public int Id { get; set; } = NoGridId;
    public bool IsVisible { get; set; } = true;

    public GuideGridVO()
    { }

    public GuideGridVO(GuideGridArgs args)
    {
        LineSpacing = args.LineSpacing;
        TieSpacing = args.TieSpacing;
        Start = args.Start;
        Bearing = args.Bearing;
        Name = args.Name;
        Width = args.Width;
        Height = args.Height;
        Pivot = args.Pivot;
    }
    public string Name { get; set; }
    public double LineSpacing { get; set; }
    public GeoPoint Start { get; set; }
    public double Bearing { get; set; }
    public double TieSpacing { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public GeoPoint Pivot { get; set; }

    public object Clone()
    {
        // MemberwiseClone copies the fields, so reference-typed members such as Name are shared
        // with the original.
        return MemberwiseClone();
    }

    /// <summary>
    /// This field is static and assignable, so every user sees one shared placeholder instance.
    /// </summary>
    public static GuideGridVO NullGrid = new()
    {
        Id = NoGridId,
        Name = "",
    };
}
