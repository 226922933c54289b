/*
 * These tests build a SurveyLineListPresentationModel from fakes and check its behaviour. Fake<T>
 * stubs properties with With and methods by name with On, and CallsTo gives back the arguments of
 * each recorded call. The tests cover three things: lines loaded at construction, the heading used
 * when a line is split at the last GPS fix, and how LineSplitterViewModel applies incoming split
 * arguments.
 */
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands.Survey;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Tests.Communication;
using ELREVEX.Views.SurveyLineList;
using Prism.Events;
using Unity;
using Xunit;

namespace ELREVEX.Tests.Views;

/// <summary>
/// The survey line list's model, on the paths that load no WPF.
/// </summary>
public class SurveyLineListTests
{
    /// <summary>
    /// A fixed UTC instant, so every reading and line time is deterministic.
    /// </summary>
    private static readonly DateTime Fix = new(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Tests that never reach the GPS or geodesy path pass null! for those collaborators.
    /// </summary>
    private static SurveyLineListPresentationModel Model(IUnityContainer container, ISurveyLine lines, IGPS gps, IGeoCalculator calculator) =>
        new(container, new EventAggregator(), Fake<ISurveyLineListView>.Create().Object, lines, gps, calculator, null!);

    [Fact]
    public void ListCreatedWhileASurveyIsLoadedShowsItsLines()
    {
        var line = new SurveyLineVO(1, "L1", Fix, Fix.AddMinutes(5));
        // The stub returns a one-line collection whatever the arguments.
        var lines = Fake<ISurveyLine>.Create().On(nameof(ISurveyLine.GetSurveyLinesAsCollection), _ => new ObservableCollection<SurveyLineVO> { line });

        var model = Model(new UnityContainer(), lines.Object, null!, null!);

        Assert.Equal(new[] { line }, model.SurveyLines);
    }

    [Fact]
    public void SplittingALineThatStartsOnTheLastFixTakesTheHeadingFromTheLastTwoFixes()
    {
        // The two readings are one second apart and differ only by 0.001 degrees of latitude, so
        // the first is the earlier of the last two fixes.
        var readings = new[] { new GPSReadingVO(Fix, 49, -123, 1, 49, -123), new GPSReadingVO(Fix.AddSeconds(1), 49.001, -123, 1, 49.001, -123) };
        var gpsReadings = Fake<IDataAccumulatorGPSReading>.Create()
            .With(nameof(IDataAccumulatorGPSReading.Count), readings.Length)
            .On(nameof(IDataAccumulatorGPSReading.FindIndexAtTime), args => (DateTime)args[0] == readings[1].ReadingTime ? 1 : 0)
            .On("get_Item", args => readings[(int)args[0]]);
        var gps = Fake<IGPS>.Create().With(nameof(IGPS.GPSReadings), gpsReadings.Object);
        // Bearing returns 0 so that the test checks only which points are passed to it.
        var calculator = Fake<IGeoCalculator>.Create().On(nameof(IGeoCalculator.Bearing), _ => 0.0);
        var container = new UnityContainer();
        container.RegisterInstance(Fake<ILineSplitterDialog>.Create().With(nameof(ILineSplitterDialog.ViewModel), new LineSplitterViewModel()).Object);
        var lines = Fake<ISurveyLine>.Create().On(nameof(ISurveyLine.GetSurveyLinesAsCollection), _ => new ObservableCollection<SurveyLineVO>());

        Model(container, lines.Object, gps.Object, calculator.Object).SplitSelectedLine(new SurveyLineVO(1, "L1", readings[1].ReadingTime, readings[1].ReadingTime.AddMinutes(5)));

        // Exactly one Bearing call must occur; bearing[0] and bearing[1] are its first two
        // arguments.
        var bearing = Assert.Single(calculator.CallsTo(nameof(IGeoCalculator.Bearing)));
        Assert.Equal(49.0, ((GeoPoint)bearing[0]).Latitude, 6);
        Assert.Equal(49.001, ((GeoPoint)bearing[1]).Latitude, 6);
    }

    [Fact]
    public void NewSplitArgsTakeTheSavedSettingsButKeepTheirLineAndHeading()
    {
        var line = new SurveyLineVO(1, "L1", Fix, Fix.AddMinutes(5));
        var viewModel = new LineSplitterViewModel();

        // Every setting here differs from the expected values, so the assertion below shows that
        // all of them were replaced.
        viewModel.Args = new SplitSurveyLineArgs { Line = line, LineHeading = 45, LinePrefix = "X", FirstLineNumber = 7, WindowSize = 3, MinLineLength = 1, TurnMargin = 2, HeadingTolerance = 5 };

        Assert.Equal(("L", 1, 10, 75.0, 10.0, 20.0), (viewModel.Args.LinePrefix, viewModel.Args.FirstLineNumber, viewModel.Args.WindowSize, viewModel.Args.MinLineLength, viewModel.Args.TurnMargin, viewModel.Args.HeadingTolerance));
        Assert.Same(line, viewModel.Args.Line);
        Assert.Equal(45, viewModel.Args.LineHeading);
    }
}
