/*
 * Contract for a base-station magnetometer that is also a readings model and raises
 * property-change events. It holds its own readings list and a flag for whether correction was
 * applied. Its async correction takes the average base field, reports progress, honours
 * cancellation and returns an int.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace ELREVEX.Model
{
    public interface IBaseStation : IMagReadingsModel, IMag, INotifyPropertyChanged
    {
        List<MagReadingVO> Readings { get; set; }
        bool IsBaseStationDataApplied { get; set; }

        void Clear();
        void ClearBaseStationCorrectionField(List<MagReadingVO> readingList);
        Task<int> ApplyCorrectionAsync(double averageBaseMagField, IProgress<ProgressEventArgs> progress, CancellationToken cancellationToken);
        void DeleteReadings();
        void UnhideAll();
    }
}
