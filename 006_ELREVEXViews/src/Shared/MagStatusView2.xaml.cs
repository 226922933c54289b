/*
 * Code-behind for the Mag status panel: setting Model binds it and at once shows the tuning state
 * of Model.Mag, and the context-menu and double-click handlers each send one MagCommands or
 * TxcvrCommands request. DebugPanel holds TextBlocks that can be cleared or pruned by prefix.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Views.Shared;

public partial class MagStatusView2 : IMagStatusView
{
    public IMagStatusPresentationModel Model
    {
        get => (IMagStatusPresentationModel) DataContext;
        set
        {
            DataContext = value;
            // Must follow the DataContext assignment, because the Model getter reads DataContext
            // back.
            ShowTuningState(Model.Mag.AutoTuning);
        }
    }

    public MagStatusView2()
    {
        InitializeComponent();
    }

    /// <summary>
    /// We remove the first message we find that starts with the 'start' argument.
    /// </summary>
    /// <param name="start"></param>
    public void RemoveDebugMessage(string start)
    {
        foreach (var child in DebugPanel.Children)
        {
            // The prefix match ignores case through ToUpper on both sides, and children other than
            // TextBlocks are skipped.
            if (child is TextBlock block && block.Text.ToUpper().StartsWith(start.ToUpper()))
            {
                DebugPanel.Children.Remove(block);
                // Stopping after the first removal is required: changing Children while the
                // foreach goes on would break the enumeration.
                break;
            }
        }
    }

    public void ClearDebugMessages()
    {
        DebugPanel.Children.Clear();
    }

    public void AddDebugMessage(string msg)
    {
    }

    /// <summary>
    /// Given the current state of the mag auto tuning setting, display the
    /// appropriate tuning/auto tuning DataField.
    /// </summary>
    /// <param name="isAutoTuning"></param>
    public void ShowTuningState(bool? isAutoTuning)
    {
        // Null shows "na" and true shows "Auto" on the auto indicator, while false shows the
        // tuning indicator instead; Hidden keeps the hidden control's layout space, and in the
        // false case the auto indicator's text is left as it was.
        if (!isAutoTuning.HasValue)
        {
            AutoTuningIndicator.Visibility = Visibility.Visible;
            AutoTuningIndicator.DataText = "na";
            TuningIndicator.Visibility = Visibility.Hidden;
        }
        else if (isAutoTuning.Value)
        {
            AutoTuningIndicator.Visibility = Visibility.Visible;
            AutoTuningIndicator.DataText = "Auto";
            TuningIndicator.Visibility = Visibility.Hidden;
        }
        else
        {
            AutoTuningIndicator.Visibility = Visibility.Hidden;
            TuningIndicator.Visibility = Visibility.Visible;
        }
    }

    private void AutoTuneOnContextMenuItem_Click(object sender, RoutedEventArgs e)
    {
        MagCommands.AutoTuneOn.Execute(null);
    }

    private void AutoTuneOffContextMenuItem_Click(object sender, RoutedEventArgs e)
    {
        MagCommands.AutoTuneOff.Execute(null);
    }

    private void LongDeflectIndicator_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MagCommands.ToggleLongDeflect.Execute(null);
    }

    /// <summary>
    /// Double-clicking whichever indicator is showing flips the state: the tuning indicator turns
    /// auto on, and the auto indicator, including its "na" state, turns it off.
    /// </summary>
    private void TuningIndicator_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MagCommands.AutoTuneOn.Execute(null);
    }

    private void AutoTuningIndicator_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MagCommands.AutoTuneOff.Execute(null);
    }

    private void ToggleRFContextMenuItem_Click(object sender, RoutedEventArgs e)
    {
        MagCommands.ToggleRf.Execute(null);
    }

    private void RFIndicator_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        MagCommands.ToggleRf.Execute(null);
    }

    private void UpdateTxcvrButton_Click(object sender, RoutedEventArgs e)
    {
        TxcvrCommands.GetAllStatusInfo.Execute(null);
    }

    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
        //the Mag can only update its fields while sampling is stopped.
        var isSampling = Model.Mag.IsSampling;
        // Unlike the other handlers, this passes the current sampling flag as the command
        // parameter.
        MagCommands.GetAllStatusInfo.Execute(isSampling);
    }
}
