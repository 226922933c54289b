/*
 * Holds the display state of one magnetometer node: its slot id and X/Y/Z slot offsets, its
 * status, and the brushes used to draw that status. SetStatus turns a sensor reading's flags into
 * one status, and SetAsOffline forces Off. Each status change runs the generated OnStatusChanged
 * hook, which chooses the fill, stroke and text brushes, so views bound to those brush properties
 * update when the status changes.
 */
using System.Windows.Media;

using CommunityToolkit.Mvvm.ComponentModel;

using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.MagView.MagStatus.MagArray;

public partial class NodeStatusViewModel: ObservableObject
{
    /// <summary>
    /// The MVVM Toolkit attribute generates public properties with change notification from these
    /// fields.
    /// </summary>
    [ObservableProperty] private NodeStatus _status;
    [ObservableProperty] private float _xOffset;
    [ObservableProperty] private float _yOffset;
    [ObservableProperty] private float _zOffset;

    public int SlotId { get; }

    /// <summary>
    /// Start-up and heating share blue, and error and scanning share red, so those pairs look the
    /// same in the fill.
    /// </summary>
    private readonly Brush _offlineBrush = Brushes.Silver;
    private readonly Brush _errorBrush = Brushes.Red;
    private readonly Brush _startUpBrush = Brushes.DodgerBlue;
    private readonly Brush _heatBrush = Brushes.DodgerBlue;
    private readonly Brush _scanningBrush = Brushes.Red;
    private readonly Brush _lockedBrush = Brushes.Green;

    [ObservableProperty] private Brush _statusFillBrush = Brushes.Transparent;
    [ObservableProperty] private Brush _statusStrokeBrush = Brushes.Black; 
    [ObservableProperty] private Brush _statusTextBrush = Brushes.Black;

    // ReSharper disable once UnusedMember.Global
    public NodeStatusViewModel(Node node)
    {
        // Without a slot, SlotId and the offsets stay at 0.
        if (node.Slot is not null)
        {
            SlotId = node.SlotId;
            XOffset = (float)node.Slot!.Offset.X;
            YOffset = (float)node.Slot.Offset.Y;
            ZOffset = (float) node.Slot.Offset.Z;
        }
    }

    public void SetAsOffline()
    {
        Status = NodeStatus.Off;
    }

    public void SetStatus(MagSensorReadingVO magSensorReading)
    {
        // The checks run in priority order, so a reading that is both heating up and scanning
        // becomes HeatStabling, and only a reading with none of the four flags is Ok.
        if (magSensorReading.Error)
        {
            Status = NodeStatus.Error;
            return;
        }

        if (magSensorReading.Starting)
        {
            Status = NodeStatus.StartUp;
            return;
        }

        if (magSensorReading.HeatingUp)
        {
            Status = NodeStatus.HeatStabling;
            return;
        }

        if (magSensorReading.Scanning)
        {
            Status = NodeStatus.Scanning;
            return;
        }

        Status = NodeStatus.Ok;

    }

    /// <summary>
    /// The generated setter calls this only when the new status differs from the old one, and a
    /// status not listed below leaves the brushes as they were.
    /// </summary>
    partial void OnStatusChanged(NodeStatus value)
    {
        switch (Status)
        {
        case NodeStatus.Off:
            StatusFillBrush = _offlineBrush;
            StatusStrokeBrush = Brushes.DimGray;
            // Text is black only on the silver offline fill, and white on every other fill.
            StatusTextBrush = Brushes.Black;
            break;
        case NodeStatus.Error:
            StatusFillBrush = _errorBrush;
            StatusStrokeBrush = Brushes.DimGray;
            StatusTextBrush = Brushes.White;
            break;
        case NodeStatus.StartUp:
            StatusFillBrush = _startUpBrush;
            StatusStrokeBrush = Brushes.DimGray;
            StatusTextBrush = Brushes.White;
            break;
        case NodeStatus.HeatStabling:
            StatusFillBrush = _heatBrush;
            StatusStrokeBrush = Brushes.DimGray;
            StatusTextBrush = Brushes.White;
            break;
        case NodeStatus.Scanning:
            StatusFillBrush = _scanningBrush;
            StatusStrokeBrush = Brushes.DimGray;
            StatusTextBrush = Brushes.White;
            break;
        case NodeStatus.Ok:
            StatusFillBrush = _lockedBrush;
            StatusStrokeBrush = Brushes.DimGray;
            StatusTextBrush = Brushes.White;
            break;

        }
    }
}
