/*
 * Prism module that fills the Unity container with the serial port monitor's presenter, view and
 * logger types, then resolves and runs a ModuleController. Prism calls RegisterTypes before
 * OnInitialized, so all of these registrations exist by the time the controller is resolved.
 * Registrations go to the container injected in the constructor, not to the containerRegistry
 * argument.
 */
using ELREVEX.DebugTools.SerialPortMonitor;
using Prism.Ioc;
using Prism.Modularity;
using Unity;

namespace ELREVEX.DebugTools
{
    public class DebugModule : IModule
    {
        private IUnityContainer _container { get; set; }

        public DebugModule(IUnityContainer container)
        {
            _container = container;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var control = _container.Resolve<ModuleController>();
            control.Run();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // presenters
            _container.RegisterType<ISerialPortMonitorPresentationModel, SerialPortMonitorPresentationModel>();

            // views
            _container.RegisterType<ISerialPortMonitorView, SerialPortMonitorView>();

            // data loggers
            _container.RegisterType<ISerialPortMonitor, SerialPortMonitorToFile>();
            // The unnamed registration resolves ISerialPortMonitor to SerialPortMonitorToFile, and
            // this named one makes SerialPortMonitorToRawFile available under the name "Raw".
            _container.RegisterType<ISerialPortMonitor, SerialPortMonitorToRawFile>("Raw");
        }
    }
}
