/*
 * Disposable dialog controller that exposes its view model, CreateRequested and Closed events, and
 * Open, Show and Close calls; Open accepts null.
 */
using System;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideGridDialogController : IDisposable
{
    GuideGridDialogViewModel ViewModel { get; }
    event Action? CreateRequested;
    event Action? Closed;
    void Open(GuideGridVO? existing);
    void Show();
    void Close();
}
