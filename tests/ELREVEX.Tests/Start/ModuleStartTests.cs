using ELREVEX.Parsing;
using ELREVEX.SerialCom;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Xunit;

namespace ELREVEX.Tests.Start;

/// <summary>
/// Start: App's module catalog initialised through the module manager against the Unity
/// container. Only the modules of App's catalog whose start loads no WPF and needs no SQL Server run
/// here: Parsing and SerialCom. Infrastructure's start validates the licence, whose error path shows a
/// MessageBox; DataAccess's opens the database; Model's Survey and the Views are WPF objects.
/// </summary>
public class ModuleStartTests
{
    [Fact]
    public void TheCatalogsModulesRegisterTheirTypesAndStartAgainstTheContainer()
    {
        var container = new UnityContainerExtension();
        container.RegisterInstance<IEventAggregator>(new EventAggregator());
        var catalog = new ModuleCatalog()
            .AddModule(typeof(ParsingModule))
            .AddModule(typeof(SerialComModule));

        new ModuleManager(catalog, container).Run();

        Assert.All(catalog.Modules, m => Assert.True(m.IsInitialized, m.ModuleName));
        var unity = container.Instance;
        // Parsing: a new parser, with its own line buffer, for each resolve.
        Assert.NotSame(unity.Resolve<IParser>(), unity.Resolve<IParser>());
        // SerialCom: the ports by the names SerialPortFactory asks for, the simulator of the setting.
        // (Registrations only: the ports' constructors load WPF.)
        Type PortType(string name) => unity.Registrations.Single(r => r.RegisteredType == typeof(ISerialPort) && r.Name == name).MappedToType;
        Assert.Equal(typeof(COMPort), PortType("COMPort"));
        Assert.Equal(typeof(MockMagFilePort), PortType("MockMagPort"));
    }
}
