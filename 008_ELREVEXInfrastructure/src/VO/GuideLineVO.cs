/*
 * Guide line with a name, grid id, visibility and a tie flag. Its start and end are stored as four
 * latitude/longitude numbers. Start and End expose those numbers as GeoPoint values, built on each
 * read and split apart on each write. Constructors build a line from a number and tie flag, from
 * an explicit name, or as a copy. Copy refreshes an existing line but keeps its own Id.
 */
namespace ELREVEX.Infrastructure.VO;

public class GuideLineVO
{
    public static readonly string TiePrefix = "T";
    public static readonly string LinePrefix = "L";

    /// <summary>
    /// Starts from NullGrid's Id, and the parameterless constructor then sets NoGridId explicitly.
    /// </summary>
    public int GridId { get; set; } = GuideGridVO.NullGrid.Id;
    public bool IsVisible { get; set; } = true;

    public GuideLineVO()
    {
        GridId = GuideGridVO.NoGridId;
        LineName = "";
    }

    public GuideLineVO(GeoPoint startGeoPoint, GeoPoint endGeoPoint, int lineNumber, bool isTie)
    {
        var prefix = isTie ? TiePrefix : LinePrefix;
        LineName = prefix + lineNumber.ToString("000");
        IsTie = isTie;
        Start = startGeoPoint;
        End = endGeoPoint;
    }

    /// <summary>
    /// IsTie stays false and GridId keeps its initial value.
    /// </summary>
    public GuideLineVO(string lineName, GeoPoint start, GeoPoint end)
    {
        LineName = lineName;
        Start = start;
        End = end;
    }

    /// <summary>
    /// IsTie is copied, so a copied tie line stays a tie line.
    /// </summary>
    public GuideLineVO(GuideLineVO lineVo)
    {
        Id = lineVo.Id;
        GridId = lineVo.GridId;
        LineName = lineVo.LineName;
        StartLatitude = lineVo.StartLatitude;
        StartLongitude = lineVo.StartLongitude;
        EndLatitude = lineVo.EndLatitude;
        EndLongitude = lineVo.EndLongitude;
        IsTie = lineVo.IsTie;
        IsVisible = lineVo.IsVisible;
    }
    public int Id { get; set; }
    public string LineName { get; set; }
    public double StartLatitude { get; set; }
    public double StartLongitude { get; set; }
    public double EndLatitude { get; set; }
    public double EndLongitude { get; set; }
    public bool IsTie { get; set; }

    public GeoPoint Start
    {
        // Returns a new point on every read, so changing the returned point does not move the
        // line. Assign Start to move it.
        get => new(StartLatitude, StartLongitude);
        set
        {
            StartLatitude = value.Latitude;
            StartLongitude = value.Longitude;
        }
    }

    public GeoPoint End
    {
        get => new(EndLatitude, EndLongitude);
        set
        {
            EndLatitude = value.Latitude;
            EndLongitude = value.Longitude;
        }
    }

    /// <summary>
    /// Id is not copied, unlike in the copy constructor, so the target keeps its own identity.
    /// </summary>
    public void Copy(GuideLineVO guideLineVo)
    {
        GridId = guideLineVo.GridId;
        LineName = guideLineVo.LineName;
        End = guideLineVo.End;
        Start = guideLineVo.Start;
        IsTie = guideLineVo.IsTie;
        IsVisible = guideLineVo.IsVisible;
    }
}
