using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ELREVEX.Views
{
    /// <summary>
    /// This contains all of the UI-specific presentation properties such as Named View id, 
    /// or visibility of the View.
    /// 
    /// Most other properties whose values are likely to be shareable over multiple views, 
    /// are in the DataModel interface.
    /// 
    /// In addition, the SelectionModel contains, by reference, other PresentationModels.
    /// The PresentationModel items (only one instance of each one, ever) may also contain
    /// UI-specific properties, but, in general, presentation objects contain properties 
    /// that are likely to be needed by more than one View and also they contain references
    /// after construction time to objects from the core Domain Model. 
    /// </summary>
    public interface IViewSelectionModel
    {
        /// <summary>
        /// The unique short name for a view.
        /// Used in SaveSettings() to determine which file to save into,
        /// and for the currently selected tab.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Flag set when we're in NOW mode.
        /// This tells us to take extra care not to allow
        /// user interaction to move the scale, since the
        /// scale is using the time as its "Now" origin.
        /// </summary>
        bool IsNowMode { get; set; }

        /// <summary>
        /// Timeline of the whole survey that selections are made within.
        /// </summary>
        ITimeline SurveyTimeline { get; }

        /// <summary>
        /// Keyed by marker group ID; a group missing from the map has no visibility set here.
        /// </summary>
        Dictionary<int, Visibility> MarkerGroupVisibility { get; set; }
        
        MarkerVO SelectedMarker { get; set; }

        MarkerGroupVO SelectedMarkerGroup { get; set; }

        SurveyLineVO SelectedSurveyLine { get; set; }
        /// <summary>
        /// Start and end bound the current selection; the range and duration values follow from
        /// them.
        /// </summary>
        DateTime SelectionStartTime { get; }
        DateTime SelectionEndTime { get; }
        DateRange SelectionRange { get; }
        DateTime MidSelectionTime { get; }
        TimeSpan SelectionDuration { get; }
        /// <summary>
        /// Logged duration can be shorter than the selection duration when data is missing within
        /// the range.
        /// </summary>
        TimeSpan SelectionLoggedDuration { get; }

        IPrintStatus PrintStatus { get; set; }
        IDeviceDescriptor SelectedTerminalDevice { get; set; }


        //Analysis
        double MainFullScale { get; set; }


        //GPS
        GuideLineVO SelectedGuideLine { get; set; }
        /// <summary>
        /// Grid tied to the chosen guide line.
        /// </summary>
        GuideGridVO SelectedGrid { get; set; }

        // Vertical Zones
        double AltitudeBadThreshold { get; set; }
        /// <summary>
        /// Each vertical zone has a good and a bad threshold, set together through
        /// SetVerticalZoneThreshold.
        /// </summary>
        double AltitudeGoodThreshold { get; set; }
        double DepthBadThreshold { get; set; }
        double DepthGoodThreshold { get; set; }
        double BottomBadThreshold { get; set; }
        double BottomGoodThreshold { get; set; }

        IGeoImageModel SelectedGeoImage { get; set; }

        IMag Mag { get; set; }

        /// <summary>
        /// Called when the user unchecks one of the toolbar MarkerGroup filters
        /// </summary>
        /// <param name="args"></param>
        void SetMarkerGroupVisibility(NotifyMarkerVisibilityEventArgs args);

        /// <summary>
        /// Used to pass along to the BOBTimeline the current visibility of the
        /// MarkerTiers, so that Marker media-button navigation can only navigate
        /// through visible markers
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        bool IsMarkerGroupVisible(int groupID);

        /// <summary>
        /// Called when the user clicks the Select Last Seconds button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="duration"></param>
        /// <param name="notifyAll"></param>
        void SelectRangeAtEnd(object sender, TimeSpan duration, bool notifyAll=false);

        /// <summary>
        /// With notifyAll set, every listener is told of the new range, including the sender.
        /// </summary>
        void SelectRange(object sender, DateTime start, DateTime end, bool notifyAll = false);

        /// <summary>
        /// Called when play is enabled, when the selectDownSampled button is pressed
        /// when in Plot and Analysis views, and when a MarkerVO is selected
        /// </summary>
        /// <param name="selectedDateTime"></param>
        void SelectRangeAroundTime(DateTime selectedDateTime);

        /// <summary>
        /// Called when the user types a new time on the plot, or clicks on a marker tier.
        /// </summary>
        /// <param name="selectedDateTime"></param>
        void SelectRangeAroundTime(DateTime selectedDateTime, TimeSpan duration, bool notifyAll=false);

        /// <summary>
        /// Called when the user clicks on a Plot or MarkerTier, or when
        /// the user types a time into one of the place-time dialog boxes.
        /// </summary>
        /// <param name="time"></param>
        void SelectPoint(DateTime time);

        /// <summary>
        /// Picks the grid that goes with the given guide line.
        /// </summary>
        void SelectGuideGrid(GuideLineVO guideLine);

        /// <summary>
        /// Called whenever the user clicks on a GuideLine in the GlobeControl map view,
        /// or after the user adds a new Map line, or changes the active map line's projection
        /// by selecting it from the Projection drop down list.
        /// </summary>
        /// <param name="guideLine"></param>
        void SelectGuideLine(GuideLineVO guideLine);

        /// <summary>
        /// Upon the selection of the new named view, we make sure the vertical zone
        /// scale represents the vertical zones of the positions and settings
        /// of the selected view.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="good"></param>
        /// <param name="bad"></param>
        void SetVerticalZoneThreshold(string position, double good, double bad);

        /// <summary>
        /// Makes the given image the current geo image.
        /// </summary>
        void SelectGeoImage(IGeoImageModel gim);

        /// <summary>
        /// Widens the selection to cover the whole survey.
        /// </summary>
        void SelectAll();

        /// <summary>
        /// Same as the start and end overload, but takes a DateRange.
        /// </summary>
        void SelectRange(object sender, DateRange range, bool notifyAll = false);

    }
}
