using Xunit;

// The parts keep their settings in static stores (AppSettings, the app config), so the test classes run one after
// another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
