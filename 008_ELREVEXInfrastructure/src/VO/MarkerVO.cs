/*
 * Represents a marker with a time, label, text, group and optional payload. The group color is
 * kept both as a Color and as a packed uint, and each setter refreshes the other. Clone and
 * CopyFrom copy state between markers.
 */
using System.Windows.Media;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Marker;
using System.Text.Json.Serialization;

namespace ELREVEX.Infrastructure.VO;

/// <summary>
///     MarkerVO is a simple class representing a marker.
/// </summary>
[Serializable]
[System.Diagnostics.DebuggerDisplay("{Label}")]
public class MarkerVO : ICloneable
{
    public const int UnknownId = -1;

    /// <summary>
    /// Kept in step with _groupColorCode by the GroupColor and GroupColorCode setters.
    /// </summary>
    private Color _groupColor;
    private DateTime _time;

    private IMarkerPayload _payload;

    public Guid PayloadId { get; set; } = Guid.Empty;

    public bool SnapToPath { get; set; } = true;

    private uint _groupColorCode = 0xFF000000;

    public MarkerVO()
    {
        this.Id = UnknownId;
        this.GroupName = "";
        this.AutoLabel = false;
        this.MarkerNumber = UnknownId;
        this.Label = "";
        this.MarkerText = "";
        this.GroupID = MarkerGroupVO.NoGroupId;
        this.Time = DateTime.UtcNow;
    }

    /// <summary>
    /// Id is not assigned here, so it stays 0 rather than UnknownId. Time is marked UTC by its
    /// setter.
    /// </summary>
    public MarkerVO(
        DateTime markerDateTime,
        string   label,
        bool     autoLabel,
        string   markerText,
        int      markerGroupID,
        int      markerNumber)
    {

        this.GroupName = "";
        this.Time = markerDateTime;
        this.Label = label;
        this.AutoLabel = autoLabel;
        this.MarkerText = markerText;
        this.GroupID = markerGroupID;
        this.MarkerNumber = markerNumber;
    }

    public int Id { get; set; }

    /// <summary>
    /// Left out of JSON, where PayloadId carries the link instead. Assigning null clears the
    /// payload but leaves PayloadId unchanged.
    /// </summary>
    [JsonIgnore]
    public IMarkerPayload Payload
    {
        get => this._payload;
        set
        {
            this._payload = value;
            if (value != null)
                this.PayloadId = value.Id;
        }
    }

    public string GroupName { get; set; }

    public bool AutoLabel { get; set; }

    public bool IsLocked { get; set; }

    [Obsolete]
    public int MarkerNumber { get; set; }

    /// <summary>
    /// SpecifyKind only relabels the kind, so a local time keeps its clock value and is not
    /// converted.
    /// </summary>
    public DateTime Time
    {
        get => _time;
        set => _time = DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    public int GroupID { get; set; }

    public string MarkerText { get; set; }

    public string Label { get; set; }

    public GeoPoint Location { get; set; }

    public uint GroupColorCode { 
        get => _groupColorCode; 
        set
        {
            _groupColorCode = value;
            this._groupColor = _groupColorCode.ToColor();
        }
    }

    /// <summary>
    ///   Gets the marker group's color
    /// </summary>
    public Color GroupColor
    {
        get => this._groupColor;

        set
        {
            _groupColor = value;
            _groupColorCode = _groupColor.ToUInt();
        }
    }

    #region Public Methods

    /// <summary>
    /// Copies only the group id, name and color, and going through GroupColor also refreshes
    /// GroupColorCode. A null marker changes nothing.
    /// </summary>
    public void SetGroup(MarkerVO marker)
    {
        if (marker == null)
            return;

        this.GroupID = marker.GroupID;
        this.GroupName = marker.GroupName;
        this.GroupColor = marker.GroupColor;

    }

    public void SetGroup(MarkerGroupVO grp)
    {
        if (grp == null)
            return;

        GroupID = grp.ID;
        this.GroupName = grp.Name;
        this.GroupColor = grp.Color;
    }

    /// <summary>
    /// Builds a multi-line tooltip. It starts with the label if there is one. With SnapToPath it
    /// adds the time as a date line and a time line with milliseconds. Otherwise it adds the
    /// lat/lon and UTM strings, which are blank when Location is null. The marker text, if any,
    /// comes last.
    /// </summary>
    public string DefaultToolTip 
    {
        get
        {
            var res = "";

            if (!string.IsNullOrWhiteSpace(Label))
                res = Label + " ";

            if (SnapToPath)
                res += $"\n{Time:dd-MMM-yyyy\nHH:mm:ss.fff}";
            else
                res += $"\n{Location?.LatLonString}\n{Location?.UtmString}";

            if (!string.IsNullOrWhiteSpace(MarkerText))
                res += "\n" + MarkerText;

            return res;
        }
    }

    /// <summary>
    /// Id is copied separately because CopyFrom skips it. The payload is replaced by its own Clone,
    /// whose Id then sets PayloadId. MarkerNumber is not copied and stays UnknownId.
    /// </summary>
    public static MarkerVO Clone(MarkerVO source)
    {
        var res = new MarkerVO();
        res.CopyFrom(source);
        res.Id = source.Id;
        res.Payload = source.Payload?.Clone();

        return res;
    }

    public object Clone() => Clone(this);

    /// <summary>
    /// PayloadId is set before Payload, so a non-null payload overwrites it with the payload's Id.
    /// Id and MarkerNumber are not copied.
    /// </summary>
    public void CopyFrom(MarkerVO newVo)
    {
        Time         = newVo.Time;
        GroupID      = newVo.GroupID;
        GroupColor   = newVo.GroupColor;
        GroupName    = newVo.GroupName;
        AutoLabel    = newVo.AutoLabel;
        Label        = newVo.Label;
        MarkerText   = newVo.MarkerText;
        IsLocked     = newVo.IsLocked;
        SnapToPath   = newVo.SnapToPath;
        PayloadId    = newVo.PayloadId;
        Payload      = newVo.Payload;
        Location     = newVo.Location;
    }

    #endregion
}
