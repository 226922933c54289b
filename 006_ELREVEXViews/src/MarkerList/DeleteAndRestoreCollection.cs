/*
 * Undoes deletions of the marker groups and markers collected in the two public lists, restoring
 * every group before any marker. Restore leaves both lists as they are.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Views.MarkerList
{
  public class DeleteAndRestoreCollection
  {
    /// <summary>
    /// Filled by outside code; Restore reads both lists but never adds to or clears them.
    /// </summary>
    public List<MarkerGroupViewModel> DeletedMarkerGroups = new List<MarkerGroupViewModel>();
    public List<MarkerViewModel> DeletedMarkers = new List<MarkerViewModel>();

    public void Restore()
    {
      RestoreGroups();
      RestoreMarkers();
    }

    private void RestoreGroups()
    {
      if (!DeletedMarkerGroups.Any())
      {
        return;
      }

      foreach (var mg in DeletedMarkerGroups)
      {
        mg.UndeleteGroup();
      }
    }

    private void RestoreMarkers()
    {
      if (!DeletedMarkers.Any())
      {
        return;
      }

      foreach (var m in DeletedMarkers)
      {
        m.UndeleteMarker();
      }
    }
  }
}
