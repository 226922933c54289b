/*
 * Disposable controller bound to a GuideGridDialogViewModel, with calls to place a grid for
 * editing, start, sync from the avatar, apply the dialog, update spacing and restore a pivot.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideGridAvatarController : IDisposable
{
    void Bind(GuideGridDialogViewModel viewModel);
    void PlaceForEdit(GuideGridVO grid);
    void Start();
    void SyncFromAvatar();
    void ApplyDialog();
    void UpdateSpacing();
    void RestorePivot(GeoPoint pivot);
}
