using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Creates, edits and removes marker groups.
/// </summary>
public interface IMarkerGroup
{
    /// <summary>
    /// Returns the stored group, which may carry values set on saving.
    /// </summary>
    MarkerGroupVO AddMarkerGroup(MarkerGroupVO markerGroupVO);

    /// <summary>
    /// Removes the given marker group and deletes all markers that were associated with it
    /// </summary>
    /// <param name="markerGroup"></param>
    void DeleteMarkerGroup(MarkerGroupVO markerGroup);
    void EditMarkerGroup(MarkerGroupVO markerGroup);
    MarkerGroupVO GetDefaultMarkerGroup();
    MarkerGroupVO GetByID(int id);
}
