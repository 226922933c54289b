/*
 * A WPF user control whose DataContext is its view model; outside the designer, if no DataContext
 * exists at initialization, one is resolved from the injected Unity container.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Unity;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class MagArrayPanel : UserControl
    {
        public MagArrayConfiguratorViewModel? ViewModel
        {
            // Yields null when DataContext is unset or holds another type.
            get => DataContext as MagArrayConfiguratorViewModel;
            set => DataContext = value;
        }

        private readonly IUnityContainer _container;

        public MagArrayPanel(IUnityContainer container)
        {
            _container = container;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // An existing DataContext is kept; only a missing one is filled.
            if (DataContext is null)
            {
                ViewModel = _container.Resolve<MagArrayConfiguratorViewModel>();
            }
        }
    }
}
