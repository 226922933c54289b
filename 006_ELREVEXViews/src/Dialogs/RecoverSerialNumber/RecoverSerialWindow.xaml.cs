/*
 * Window whose data context is a MagArrayConfiguratorViewModel taken from a Unity container. The
 * container is stored before InitializeComponent because OnInitialized runs during that call and
 * resolves the view model there. Resolution is skipped in the designer, and also when a
 * DataContext is already present.
 */
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using Unity;
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Dialogs.RecoverSerialNumber
{
    public partial class RecoverSerialWindow : Window
    {
        private readonly IUnityContainer _container;

        public MagArrayConfiguratorViewModel ViewModel
        {
            get => DataContext as MagArrayConfiguratorViewModel;
            set => DataContext = value;
        }

        public RecoverSerialWindow(IUnityContainer container)
        {
            _container = container;
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (ViewModel == null)
                ViewModel = _container.Resolve<MagArrayConfiguratorViewModel>();
        }
    }
}
