/*
 * Model for reviewing base-station mag readings. It imports readings, hides or unhides them by
 * selection, by date range or all at once, then applies the correction or clears everything. The
 * view reports point selection by reading time, while InitializeView and UpdateView refresh the
 * paired view.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System;

namespace ELREVEX.Views.BaseStationDataReview
{
    public interface IBaseStationReviewPresentationModel
    {
        void Show();

        void ApplyCorrection();
        void ClearAll();
        void HideRange(DateRange range);
        void UpdateView();

        IBaseStationReviewView View { get; set; }
        void ImportBaseStationData();
        void NotifyCorrectionApplicationComplete();
        void NotifyPointSelectionChanged(DateTime readingTime);
        void UnhideReadings(System.Collections.Generic.IEnumerable<MagReadingVO> selectedItems);
        void HideReadings(System.Collections.Generic.IEnumerable<MagReadingVO> selectedItems);
        void UnhideAll();

        void InitializeView();
    }
}
