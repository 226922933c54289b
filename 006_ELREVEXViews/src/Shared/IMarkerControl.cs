/*
 * Contract for a marker control that can be locked, selected, reset and set to a time.
 */
using System;

namespace ELREVEX.Views.Shared;

public interface IMarkerControl
{
    bool IsLocked { get; }
    bool IsSelected { get; set; }
    void SetMarkerTime(DateTime theTime);
    void Reset();
    double FlagSize { get; set; }
}
