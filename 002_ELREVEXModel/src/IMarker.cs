using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using System.ComponentModel;

namespace ELREVEX.Model;

/// <summary>
/// Markers and their groups, with database updates and change notices.
/// </summary>
public interface IMarker
{
    List<MarkerVO> Markers { get; }
    List<MarkerGroupVO> MarkerGroups { get; }
    event PropertyChangedEventHandler PropertyChanged;
    void SetLocation(MarkerVO markerVo);

    void Load();

    /// <summary>
    /// Returns false when the marker is not added; CanAdd checks this up front.
    /// </summary>
    bool Add(MarkerVO marker);

    void AddMarker(MarkerVO markerVo);
    void UpdateMarker(MarkerVO marker);

    /// <summary>
    /// Update in db, model and notify
    /// </summary>
    /// <param name="marker"></param>
    void DeleteMarker(MarkerVO marker);

    /// <summary>
    /// Get the marker at a given time. 
    /// Returns null if the time doesn't currently fall on a Marker.
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    MarkerVO GetMarkerAtTime(DateTime time);

    List<MarkerVO> CopyMarkerList();
    /// <summary>
    /// Reports progress as an int and returns whether all positions were recalculated.
    /// </summary>
    Boolean RecalculateMarkerPositions(Action<int> reportProgress);

    /// <summary>
    /// By default creates the group when missing, so a non-null group is expected back.
    /// </summary>
    MarkerGroupVO GetMarkerGroupVO(string groupName, bool addIfMissing = true);
    /// <summary>
    /// Adds a marker at the GPS receive time.
    /// </summary>
    void AddGPSEventMarker(string label, DateTime timeReceived);

    /// <summary>
    /// Updates when the marker exists, otherwise adds it.
    /// </summary>
    void UpdateOrAddMarker(MarkerVO newVo);

    void DeleteMarkersInGroup(int grpId);

    bool CanAdd(MarkerVO markerVo);
}
