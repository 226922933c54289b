/*
 * Window that hosts SetMainSensorsVM. If no view model was assigned, it resolves one from the
 * Unity container, except in the designer. As the window closes, it executes the view model's
 * "changes viewed" command.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Unity;

namespace ELREVEX.Views.Dialogs.SetMainSensorsDialog
{
    public partial class SetMainSensorsWindow : Window
    {
        private readonly IUnityContainer _container;

        public SetMainSensorsVM? ViewModel
        {
            get => DataContext as SetMainSensorsVM;
            set => DataContext = value;
        }

        public SetMainSensorsWindow(IUnityContainer container)
        {
            _container = container;
            InitializeComponent();
            this.Closing += SetMainSensorsWindow_Closing;
        }

        private void SetMainSensorsWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // This assumes a view model is present, either assigned by the caller or resolved in
            // OnInitialized.
            this.ViewModel!.NotifyUserViewedChangesCommand.Execute(this);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // A DataContext assigned by the caller is kept; only an empty one is filled from the
            // container.
            if (ViewModel is null)
            {
                ViewModel = _container.Resolve<SetMainSensorsVM>();
            }
        }
    }
}
