/*
 * Keeps a Unity container and the IEventAggregator resolved from it at construction; the static
 * schema flag is shared by all instances, and OnDbChanged resets it to false.
 */
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using Unity;

namespace ELREVEX.DataAccess.EFCore;

public class BOBDbContextFactory
{
    private readonly IUnityContainer _container;
    private readonly IEventAggregator _eventAggregator;
    private BOBDbContext _context;
    private static bool _dbHasLatestSchema;

    public BOBDbContextFactory(IUnityContainer container)
    {
        _container = container;
        _eventAggregator = _container.Resolve<IEventAggregator>();
    }

    public static void OnDbChanged() => _dbHasLatestSchema = false;
}
