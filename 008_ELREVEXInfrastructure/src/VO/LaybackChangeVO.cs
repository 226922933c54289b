/*
 * Layback change that sets a distance and sideways offset taking effect at ChangeTime, and that
 * also serves as a marker payload. UpdateMarkerVo syncs a marker with it. A locked marker's time
 * wins; otherwise this change's time is pushed to the marker, and the label, text and payload link
 * are refreshed. UpdateFromMarker pulls a moved marker's time back and runs the update command.
 * Add, Delete and ShowEditView likewise pass this object to application commands.
 */
using System;
using System.Diagnostics;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Marker;

namespace ELREVEX.Infrastructure.VO;

[DebuggerDisplay("{ChangeTime} - {Distance}m")]
public class LaybackChangeVO : IMarkerPayload, ICloneable
{
    public const string LaybackChangeLabelPrefix = "Layback: ";
    /// <summary>
    /// Each construction makes a new Guid. Clone overwrites it, so a clone keeps the original Id.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public LaybackChangeVO()
    {
    }

    public LaybackChangeVO(DateTime changeTime, double distance, double offset)
    {
        ChangeTime = changeTime;
        Distance = distance;
        Offset = offset;
    }
    public DateTime? Created { get; set; }
    public DateTime? Modified { get; set; }
    public DateTime? Deleted { get; set; }
    public DateTime? Applied { get; set; }
    public DateTime ChangeTime { get; set; }
    public double Distance { get; set; }
    public double Offset { get; set; }
    public string Notes { get; set; }

    /// <summary>
    /// Returns true only when the marker changed. When a locked marker changes only this object's
    /// ChangeTime, it returns false.
    /// </summary>
    public bool UpdateMarkerVo(ref MarkerVO markerVO)
    {
        if (markerVO == null) return false;
        var updated = false;
        if (markerVO.IsLocked)
        {
            ChangeTime = markerVO.Time;
        }
        else
        {
            if (markerVO.Time != ChangeTime)
            {
                markerVO.Time = ChangeTime;
                updated = true;
            }
        }

        // Values use one decimal place, and the prefix's trailing space doubles with the next one.
        // For example, Distance 12.34 and Offset -2.06 give "Layback:  12.3m, offset:-2.1m ".
        var label = markerVO.IsLocked
            ? $"Initial {LaybackChangeVO.LaybackChangeLabelPrefix} {Distance:F1}m, offset:{Offset:F1}m "
            : $"{LaybackChangeVO.LaybackChangeLabelPrefix} {Distance:F1}m, offset:{Offset:F1}m ";
        // MarkerText is rebuilt only when the label changes. An offset whose SafeSign is 1 reads
        // as starboard, and every other result reads as port.
        if (markerVO.Label != label)
        {
            markerVO.Label = label;
            markerVO.MarkerText =
                $"Layback set to {Distance:F1}m offset by {Math.Abs(Offset):F1}m to {(Offset.SafeSign() == 1 ? "starboard" : "port")}";
            updated = true;
        }

        // Rebinding the marker's payload to this object also counts as an update.
        if (!ReferenceEquals(markerVO.Payload, this))
        {
            markerVO.Payload = this;
            updated = true;
        }
        return updated;
    }

    public bool NeedsUpdateFromMarker(MarkerVO markerVO)
    {
        if (markerVO is null || ChangeTime == markerVO.Time)
        {
            return false;
        }
        return true;
    }

    public bool UpdateFromMarker(MarkerVO markerVO)
    {
        // ChangeTime is set before the command runs, so the command receives the new time.
        if (NeedsUpdateFromMarker(markerVO) == false) return false;
        ChangeTime = markerVO.Time;
        Commands.SurveyCommands.UpdateLaybackChangeCommand.Execute(this);
        return true;
    }

    public IMarkerPayload Clone()
    {
        return new LaybackChangeVO
        {
            Id = this.Id,
            Created = this.Created,
            Modified = this.Modified,
            Deleted = this.Deleted,
            Applied = this.Applied,
            ChangeTime = this.ChangeTime,
            Distance = this.Distance,
            Offset = this.Offset,
            Notes = this.Notes
        };
    }

    public void Delete()
    {
        Commands.SurveyCommands.DeleteLaybackChangeCommand.Execute(this);
    }

    public void ShowEditView()
    {
        Commands.ViewCommands.ShowLaybackDistanceWindowCommand.Execute(this);
    }

    public void Add()
    {
        Commands.SurveyCommands.AddLaybackChangeCommand.Execute(this);
    }

    /// <summary>
    /// Performs a shallow equal checking only values that are persisted to database.
    /// </summary>
    /// <param name="lbc"></param>
    /// <returns></returns>
    public bool VirtuallyEquals(LaybackChangeVO lbc)
    {
        if (lbc is null) return false;
        return this.Distance.VirtuallyEquals(lbc.Distance, 1) &&
               this.Offset.VirtuallyEquals(lbc.Offset, 1);
    }

    /// <summary>
    /// Explicit interface method that returns the typed Clone result.
    /// </summary>
    object ICloneable.Clone()
    {
        return this.Clone();
    }
}
