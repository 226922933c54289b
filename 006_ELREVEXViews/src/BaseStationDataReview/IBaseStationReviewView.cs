/*
 * View for base-station review that holds the reading list, hosts a plot panel and a series
 * selector, and can select a reading by index.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.SeriesSelector;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ELREVEX.Views.BaseStationDataReview
{
    public interface IBaseStationReviewView
    {
        IBaseStationReviewPresentationModel Model { get; set; }
        List<MagReadingVO> Readings { get; set; }

        void Show();
        void Close();
        Panel PlotHolder { get; }
        SeriesSelectorView SeriesSelector { get; }

        void SelectItem(int index);
    }
}
