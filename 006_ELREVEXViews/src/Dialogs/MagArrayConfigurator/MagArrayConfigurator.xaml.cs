/*
 * Code-behind for a configuration dialog whose view model is held as the DataContext, resolved
 * from a Unity container unless one is already set. The view model can close the window through
 * its RequestClose event, and a user-initiated close first asks about invalid or unsaved changes.
 * Grid focus loss and selection, per-node checkbox clicks and a multi-port button are forwarded to
 * view-model commands, node setters or routed commands. The power checkbox either reverts itself
 * or marks the node's power as unknown and sends a power command keyed by the node's serial
 * number.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using Unity;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class MagArrayConfigurator
    {
        /// <summary>
        /// Used only in OnInitialized, to resolve the view model when no DataContext of that type
        /// exists yet.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// Returns null whenever the DataContext is missing or of another type, which is why the
        /// handlers below use null-conditional access.
        /// </summary>
        public MagArrayConfiguratorViewModel ViewModel { get => DataContext as MagArrayConfiguratorViewModel; set => DataContext = value; }

        public MagArrayConfigurator(IUnityContainer container)
        {
            // Must be assigned before InitializeComponent, because loading the XAML ends
            // initialization and raises OnInitialized, which reads the container.
            _container = container;
            InitializeComponent();
            // Nothing in this file resets this cursor.
            LockOutGrid.Cursor = Cursors.Wait;

        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // In the designer there is no container to resolve from, so wiring is skipped.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Keeps a view model already supplied as DataContext, for example from XAML, and
            // resolves one only otherwise.
            ViewModel ??= _container.Resolve<MagArrayConfiguratorViewModel>();

            ViewModel.RequestClose += ViewModel_RequestClose;
          
        }


        private void ViewModel_RequestClose(object sender, EventArgs e)
        {
            // Detaching the closing handler first means a close requested by the view model skips
            // the save and discard prompts.
            Closing -= MagArrayConfigurator_OnClosing;
            Close();

        }



        private void MagArrayConfigurator_OnClosing(object sender, CancelEventArgs e)
        {
            
            // Errors take priority over unsaved changes: for an invalid configuration, OK closes
            // without submitting or cancelling edits, and the dirty check is never reached.
            if (ViewModel?.HasErrors == true)
            { 
                var discard = MessageBox.Show("The current configuration is not valid. Sensor data may be missed, or inaccurate.", "Cancelling Configuration", MessageBoxButton.OKCancel);

                if (discard == MessageBoxResult.Cancel)
                    e.Cancel = true;
            }
            else if (ViewModel?.IsDirty() == true)
            {
                // Yes submits and No cancels the edits, both before the window finishes closing;
                // Cancel keeps it open.
                var discard = MessageBox.Show("Do you want to save you changes to the configuration?", "Unsaved Configuration Changes", MessageBoxButton.YesNoCancel);

                switch (discard)
                {
                    case MessageBoxResult.Yes:
                        ViewModel.SubmitCommand.Execute(null);
                        break;
                    case MessageBoxResult.No:
                        ViewModel.CancelEditCommand.Execute(null);
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
        }

        private void NodeTable_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Validation is rerun each time the node table loses focus.
            ViewModel?.ValidateCommand.Execute(null);
        }

        private void PadFrameWing()
        {
            if (ViewModel == null) return;

            foreach (var item in WingTabControl.Items)
            {
            }
        }

        /// <summary>
        /// Inserts null items as spacers: 0, 1 or 4+ items are left as is, and 2 items [A,B] become
        /// [A,null,B]. With 3 items, itemCount stays 3, so the second insert lands at index 2.
        /// </summary>
        private void AddPaddingSlots(ItemsControl control)
        {
            var itemCount = control.Items.Count;
            if (itemCount <= 1) return;

            switch (itemCount)
            {
                case 2:
                    control.Items.Insert(1, null);
                    break;
                case 3:
                    control.Items.Insert(1, null);
                    control.Items.Insert(itemCount - 1, null);
                    break;
            }
        }

        private void UpdateOffsetSpanList()
        {

            // Does nothing when there is no view model or no selected frame name.
            if (string.IsNullOrEmpty(ViewModel?.SelectedFrameName)) return;

            XOffsetSpanControl.Items.Clear();
            // For an odd slot count the middle index is skipped: 5 slots give skip 2 and four
            // offsets. For an even count skip stays -1 and every offset is added.
            var skip = -1;
            if (ViewModel.SlotVMs.Count % 2 != 0 )
            {
                skip = ViewModel.SlotVMs.Count / 2;
            }
            for (var i =0; i < ViewModel.SlotVMs.Count; i++)
            {
                if (i != skip)
                    XOffsetSpanControl.Items.Add(ViewModel.SlotVMs[i].OffsetVM);
            }

        }

        private void FrameNameBlock_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Only a NodeViewModel selection is forwarded, and any exception is written to the console
        /// instead of propagating out of the event.
        /// </summary>
        private void NodeTable_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is DataGrid dg)
                {
                    if (dg.SelectedItem is NodeViewModel nodeVM)
                    {
                        ViewModel?.SelectCommand.Execute(nodeVM);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

        }

        private void WingTemplate_OnLoaded(object sender, RoutedEventArgs e)
        {

        }


        private void FrameworkElement_OnInitialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// IsChecked == true treats an indeterminate (null) checkbox as false. The tilt, depth and
        /// altimeter handlers below follow the same pattern.
        /// </summary>
        private void MagToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox button)
            {
                if (button.DataContext is NodeViewModel nodeVM)
                {
                    if (button.IsChecked == true)
                    {
                        nodeVM.SetMag(true);
                    }
                    else
                    {
                        nodeVM.SetMag(false);
                    }
                }
            }
        }

        private void TiltToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox button)
            {
                if (button.DataContext is NodeViewModel nodeVM)
                {
                    if (button.IsChecked == true)
                    {
                        nodeVM.SetTilt(true);
                    }
                    else
                    {
                        nodeVM.SetTilt(false);
                    }
                }
            }
        }

        

        private void DepthToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox button)
            {
                if (button.DataContext is NodeViewModel nodeVM)
                {
                    if (button.IsChecked == true)
                    {
                        nodeVM.SetDepth(true);
                    }
                    else
                    {
                        nodeVM.SetDepth(false);
                    }
                }
            }
        }

        private void AltToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox button)
            {
                if (button.DataContext is NodeViewModel nodeVM)
                {
                    if (button.IsChecked == true)
                    {
                        nodeVM.SetAltimeter(true);
                    }
                    else
                    {
                        nodeVM.SetAltimeter(false);
                    }
                }
            }
        }

        private void MultiPortConfigButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Raises the routed command with no parameter; whatever handles it decides what opens.
            ViewCommands.ShowMultiPortConfigurator.Execute(null);
        }


        private void PowerToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox button)
                return;

            if (button.DataContext is not NodeViewModel nodeVM)
                return;

            // The value read here is used both to restore the node when the change is refused and
            // to choose which power command is sent.
            var previousState =  nodeVM.IsPowerOn;

            // For non-configurable nodes the state is written back, and UpdateTarget pulls it into
            // the checkbox so the display matches the view model again.
            if (nodeVM.IsConfigurable != true) //Only activate these for the master node.
            {
                User.ShowMessageBox("Changing power state only works on the master node", "Power On/Off");

                //revert the state.
                nodeVM.IsPowerOn = previousState;
                button.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();

            }
            else //if we have changed the nodes power status.
            {
                // Power is marked unknown (null) on both the view model and the node, and the
                // checkbox is refreshed, until the sent command reports a state.
                nodeVM.IsPowerOn = null;
                button.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();

                nodeVM.Node.IsPowerOn = null;

                // A node that was on is sent power-off and one that was off is sent power-on; an
                // unknown state sends a status query instead.
                if (previousState == true)
                {
                    MagCommands.SetNodePowerOff.Execute(nodeVM.Node.SerialNumber);
                }
                else if (previousState == false)
                {
                    MagCommands.SetNodePowerOn.Execute(nodeVM.Node.SerialNumber);
                }
                else
                {
                    //command for getting power status of node
                    MagCommands.GetNodePowerStatus.Execute(nodeVM.Node.SerialNumber);
                }

            }

        }


        
    }
}
