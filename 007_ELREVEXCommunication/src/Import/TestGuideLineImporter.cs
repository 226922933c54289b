using Prism.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Unity;

namespace ELREVEX.Communication.Import;

/// <summary>
/// Specialization to initialize from CSV file field.
/// </summary>
public class TestGuideLineImporter : GuideLineImporter, IGuideLineImporter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TestGuideLineImporter"/> class.
    /// </summary>
    /// <param name="container">The Unity container.</param>
    /// <param name="eventAggregator">The global event aggregator.</param>
    /// <param name="guideLine">The guide line model to which to add the imported lines.</param>
    /// <param name="reporter">An error reporter test feed.</param>
    public TestGuideLineImporter(IUnityContainer container, IEventAggregator eventAggregator, IGuideLine guideLine,
        IImportReporter reporter) : 
        base(container, eventAggregator, guideLine, reporter)
    {
    }

    protected override GuideLineVO LoadObject(string[] fields)
    {
        // The column order is name, start lat, start lon, end lat, end lon. double.Parse throws on
        // bad numbers and gives no range check.
        return new GuideLineVO
        {
            LineName = fields[0],
            StartLatitude = double.Parse(fields[1]),
            StartLongitude = double.Parse(fields[2]),
            EndLatitude = double.Parse(fields[3]),
            EndLongitude = double.Parse(fields[4])
        };
    }
}
