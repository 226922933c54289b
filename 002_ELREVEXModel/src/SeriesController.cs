/*
 * Keeps the in-memory list of analysis series in step with survey loads, sensor node changes and
 * the series table, and builds or removes derived series. A survey reload clears the list before
 * loading. After loading it refills the list from storage, seeding and saving defaults if the list
 * is still empty. The two commands wired up in the constructor drive adding and deleting derived
 * series. A derived series is made by combining its operands reading by reading, then optionally
 * despiking and smoothing, then scaling, and finally bulk-storing the values under the new series
 * Id. Reloads, node changes and successful additions and deletions publish SeriesListChangedEvent
 * so views can refresh.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using Prism.Commands;
using Prism.Events;
using Unity;
using MagArray = ELREVEX.Infrastructure.Events.MagArray;

namespace ELREVEX.Model;

/// <summary>Represents a controller that manages data for the time series graph.</summary>
public class SeriesController : ISeriesController {
   /// <summary>Gets the container used for dependency injection.</summary>
   public IUnityContainer Container { get; }

   /// <summary>Gets the magnetometer survey mode controller.</summary>
   public IMag Mag { get; }

   /// <summary>Gets the global event broker.</summary>
   public IEventAggregator EventAggregator { get; }

   /// <summary>Gets or sets the base station controller.</summary>
   public IBaseStation BaseStation { get; set; }

   /// <summary>Gets the list of series to display.</summary>
   public AnalysisSeriesList SeriesList { get; set; } = new();

   /// <summary>Initializes a new instance of the <see cref="SeriesController"/> class.</summary>
   public SeriesController(IUnityContainer container, IEventAggregator eventAggregator, IMag mag,IBaseStation baseStation) {
      Container = container;
      Mag = mag;
      EventAggregator = eventAggregator;
      BaseStation = baseStation;
      // Both handlers run on every publish for the life of this controller; the commands are
      // hooked up last, once all dependencies are set.
      EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnLoadSurvey);
      EventAggregator.GetEvent<MagArray.NodeListChangedEvent>().Subscribe(OnNodeListChangedEvent);
      RegisterCommands();
   }

   private void OnNodeListChangedEvent() {
      // Adds series for the sensors now used by the structure, taking into account whether base
      // station data is applied, and then notifies listeners.
      SeriesList.AddSeriesForUsedSensors(Mag.Structure,BaseStation.IsBaseStationDataApplied);
      EventAggregator.GetEvent<SeriesListChangedEvent>().Publish(new SeriesListChangedEventArgs(this));
   }

   private void OnLoadSurvey(ReloadSurveyEventArgs args) {
      // The before-load and after-load flags are tested separately, so a single event with both
      // set clears the list and then reloads it.
      if(args.IsBeforeLoad) SeriesList?.Clear();
      if(!args.IsAfterLoad) return;
      SeriesList ??= new AnalysisSeriesList();
      // Merges stored series into whatever the list already holds without duplicating entries.
      SeriesList.AddRangeDistinct(GetSeriesFromDb()); // make sure all of our internal series are included
      // With nothing stored or present, defaults are built from the structure and written at once,
      // so the next load finds them in storage.
      if(!SeriesList.Any()) {
         SeriesList = new AnalysisSeriesList().Initialize(Mag.Structure, true);
         SaveToDb(); // save the new default series to the database
      }
      // Only the in-memory entry is removed here; the stored row is left as it is.
      SeriesList.Remove(s => s.UniqueName == AnalysisSeriesName.BaseStationAvg); // deprecated series
      EventAggregator.GetEvent<SeriesListChangedEvent>().Publish(new SeriesListChangedEventArgs(this));
   }

   public AnalysisSeries GetSeries(int? sId) {
      // A null Id, or an Id with no match, yields null.
      return sId == null ? null : SeriesList.FirstOrDefault(s => s.Id == sId);
   }

   public List<AnalysisSeries> GetSeriesList(List<int> sIdList) {
      // A null Id list yields null rather than an empty list; results follow SeriesList order, not
      // the order of sIdList.
      return sIdList == null ? null : SeriesList.Where(s => sIdList.Contains(s.Id)).ToList();
   }

   public AnalysisSeries GetMainSeries(MagStructure magStruc) {
      // With no sensors the first series is used, or null when the list is empty.
      if(!magStruc.SensorList.Any() ) return SeriesList?.FirstOrDefault();
      var mainSeries = GetMainSeriesForMag(magStruc);
      // Falls back to the first series when no preferred series is found.
      return SeriesList?.FirstOrDefault(graphSeries => graphSeries.Id == mainSeries?.Id) ?? SeriesList?.FirstOrDefault();
   }

   public AnalysisSeries GetMainSeriesForMag(MagStructure magStruc) {
      // Priority is total, vertical, horizontal, then longitudinal gradient by name, then any
      // series in gradient units, then MagneticField, then any mag-sensor series; null if none
      // match.
      return SeriesList.FirstOrDefault(s => s.UniqueName == "TotalGradient") ??
                   SeriesList.FirstOrDefault(s => s.UniqueName == "VerticalGradient") ??
                   SeriesList.FirstOrDefault(s => s.UniqueName == "HorizontalGradient") ??
                   SeriesList.FirstOrDefault(s => s.UniqueName == "LongitudinalGradient") ??
                   SeriesList.FirstOrDefault(s => s.Units == AnalysisSeries.GradientUnits) ??
                   SeriesList.FirstOrDefault(s => s.UniqueName == "MagneticField") ??
                   SeriesList.FirstOrDefault(s => s.SensorType == SensorType.Mag);
   }

   public AnalysisSeriesList GetAllSeries() {
      // Storage is read only when SeriesList is null; an existing list, even an empty one, is
      // returned unchanged.
      SeriesList ??= new AnalysisSeriesList(GetSeriesFromDb());
      return SeriesList;
   }

   public void SetFullScale(AnalysisSeriesList seriesList, double fullScale,double fullScaleHeight) {
      foreach(var series in seriesList.Where(s => s.IsSelected)) {
         // Only selected series change; e.g. height 400 over full scale 100 gives ScaleY 4. A zero
         // full scale yields an infinite ratio under double division.
         series.ScaleY = fullScaleHeight / fullScale;
         series.FullScale = fullScale;
      }
      SaveToDb();
   }

   /// <summary>Save all of the series to the database. </summary>
   /// <returns></returns>
   public bool SaveToDb() {
      // Stops at the first failed write and returns false; series written before it stay saved.
      var ss = new DataAccess.Storages.SeriesStorage(Container);
      foreach(var i in SeriesList) {
         if(ss.UpdateOrCreate(i) == false) return false;
      }
      return true;
   }

   /// <summary>
   /// Makes a list of AnalysisSeries out of the list of Series that are in the database.
   /// We need to do this in order to get the value function initialized.  It doesn't save it in the database
   /// </summary>
   /// <returns></returns>
   private List<AnalysisSeries> GetSeriesFromDb() {
      var ss = new DataAccess.Storages.SeriesStorage(Container);
      var seriesList = ss.Read();
      return seriesList
         .Select(s => {
            // Derived series read their stored per-reading value by series Id; all others read a
            // sensor or computed field through the delegate.
            var result = new AnalysisSeries(s) { GetValue = s.IsDerived ? mr => mr.GetSeriesValue(s.Id).Value : GetFieldValueDelegate(s) };
            if(s.PropertyName == "DefaultGradient") {
               // The low and high mag slots are the lowest and highest slot Ids in Mag.Structure
               // as it stands when the list is read; a single mag sensor gives the same slot
               // twice.
               var sensorTypeSlotUsages = AnalysisSeriesList.GetSensorSlotUsages(Mag.Structure);
               var lowMag = sensorTypeSlotUsages.OrderBy(ssu => ssu.Slot.Id).FirstOrDefault(ssu => ssu.SensorType == SensorType.Mag);
               var highMag = sensorTypeSlotUsages.OrderBy(ssu => ssu.Slot.Id).LastOrDefault(ssu => ssu.SensorType == SensorType.Mag);
               result.GetValue =  mr => CalcDefaultGradient(mr, lowMag, highMag);
            }
            // NaN values are skipped when summing: NaN then 5 gives 5, 5 then NaN stays 5, and 5
            // then 3 gives 8.
            result.SeriesAggregator = (mrList, idx, sum) => { // can add values, ignoring NaN
               var val = result.GetCorrectedReadingValue(mrList[idx]);
               return val.IsNaN() ? sum : sum.IsNaN() ? val : sum + val;
            };
            return result;
         }).ToList();
   }

   private GetMagReadingValueDelegate GetFieldValueDelegate(Series series) {
      // An unknown property name in any branch gives a delegate that always returns NaN.
      switch(series.SensorType) {
      case SensorType.Altimeter:
         return mr => mr.GetAltimeter(series.SlotId).Altitude;
      case SensorType.Pressure:
         return mr => mr.GetDepth(series.SlotId).Depth;
      case SensorType.Mag:
         return series.PropertyName switch {
            "Field" => mr => mr.GetMag(series.SlotId).Field,
            "SignalStrength" => mr => mr.GetMag(series.SlotId).SignalStrength,
            _ => _ => double.NaN
         };
      case SensorType.Tilt:
         return series.PropertyName switch {
            "Roll" => mr => mr.GetTilt(series.SlotId).Roll,
            "Pitch" => mr => mr.GetTilt(series.SlotId).Pitch,
            "Heading" => mr => mr.GetTilt(series.SlotId).Heading,
            _ => _ => double.NaN
         };
      default:
         // Series with other sensor types map to computed gradients and corrections; Bottom adds
         // depth and altitude from the same slot.
         return series.PropertyName switch {
            "BaseStationCorrection" => mr => mr.BaseStationCorrection,
            "HorizontalGradient" => mr => mr.HorizontalGradient,
            "LongitudinalGradient" => mr => mr.LongitudinalGradient,
            "VerticalGradient" => mr => mr.VerticalGradient,
            "TotalGradient" => mr => mr.TotalGradient,
            "Bottom" => mr => mr.GetDepth(series.SlotId).Depth + mr.GetAltimeter(series.SlotId).Altitude,
            _ => _ => double.NaN
         };
      }
   }

   public static double CalcDefaultGradient(MagReadingVO? mr, SensorTypeSlotUsage? mag1, SensorTypeSlotUsage? mag2) {
      // A missing reading, slot or mag value turns into NaN, so the result is NaN rather than an
      // exception.
      var mag1Val = mr?.GetMag(mag1?.Slot?.Id ?? -1, false)?.Field ?? double.NaN;
      var mag2Val = mr?.GetMag(mag2?.Slot?.Id ?? -1, false)?.Field ?? double.NaN;
      var magDist = mag1?.Slot?.Offset?.DistanceTo(mag2?.Slot?.Offset) ?? double.NaN;
      // Zero distance, as with one sensor read twice, returns 0; e.g. fields 50010 and 50000 with
      // offsets 2 apart give 5.
      return magDist == 0 ? 0 : (mag1Val - mag2Val) / magDist;
   }

   private void RegisterCommands() {
      // Each handler is wrapped in a DelegateCommand and attached to the shared composite command,
      // so invoking that command reaches this controller.
      AnalysisCommands.AddDerivedSeries.RegisterCommand(new DelegateCommand<object>(AddDerivedSeries));
      AnalysisCommands.DeleteDerivedSeries.RegisterCommand(new DelegateCommand<object>(DeleteDerivedSeries));
   }

   protected void DeleteDerivedSeries(object arg) {
      try {
         // Any argument other than a list of series is ignored silently.
         if(arg is not List<AnalysisSeries> seriesList) return;

         // Only derived series lose their reading values and stored rows, but every series passed
         // in is removed from SeriesList below.
         var deletedIds = seriesList.Where(ds => ds.IsDerived).Select(s => s.Id).ToList();
         // delete the values from the MagReading table
         foreach(var mr in Mag.MagReadings.Readings)
            mr.SeriesValues.RemoveAll(r => deletedIds.Contains(r.SeriesId));
         // delete the series from Series table
         var ss = new DataAccess.Storages.SeriesStorage(Container);
         foreach(var deletedId in deletedIds) ss.Delete(deletedId);
         // remove from AnalysisSeriesList
         foreach(var series in seriesList) {
            SeriesList.Remove(series);
         }
         EventAggregator.GetEvent<SeriesListChangedEvent>().Publish(new SeriesListChangedEventArgs(this));
      }
      catch(Exception ex) {
         // Errors are shown and not rethrown; steps completed before the failure stay done.
         User.ShowMessageBox("An error occurred when deleting series\n" + ex.AllMessages(), "Error deleting Series");
      }
   }

   private string BuildDerivationForCombine(AnalysisSeries newSeries, DeriveSeriesArgs args) {
      // Fewer than two operands give an empty description.
      if(args.Operands == null || args.Operands?.Count < 2) return "";
      // The verb comes from the operator name, e.g. "Average" with 3 operands gives "Averaged 3
      // series" and "Add" gives "Added".
      var derivation = $"{args.Operator.TrimEnd('e')}ed {args.Operands.Count} series";
      derivation = AppendOperandsString(args, derivation);
      return derivation;
   }

   private string AppendOperandsString(DeriveSeriesArgs args, string derivation) {
      var operandsStr = "";
      for(var i = 0; i < args.Operands.Count; i++) {
         var operand = args.Operands[i];
         // Operands are numbered from 1. A derived operand carries its own derivation indented one
         // tab further, so nested derivations nest deeper.
         var line = $"   {i + 1}. {operand.DisplayName}";
         if(operand.IsDerived)
            line += "\n" + IndentLines(operand.Derivation);
         else
            if(operand.IsCorrected) line += " + base station correction";
         // Drops the trailing newline and tab left by the indenting.
         operandsStr += "\n" + line.TrimEnd('\n', '\t');
      }

      derivation += operandsStr;
      return derivation;
   }

   private string BuildDerivationForFilter(DeriveSeriesArgs args, AnalysisSeries originalSeries) {
      var derivation = "";

      // A combination is described by its operands; otherwise only the single original series is
      // named.
      if(args.IsCombination)
         derivation = BuildDerivationForCombine(args.Series, args);
      else {
         derivation = $"Derived from {originalSeries?.DisplayName}";
         if(originalSeries?.IsDerived == true)
            derivation += "\n" + IndentLines(originalSeries.Derivation).TrimEnd('\n', '\t');
         else
            if(originalSeries?.IsCorrected == true) derivation += " + base station correction";
      }

      if(args.WantDespike) {
         var spike_option = args.WantSpikeSamplesInterpolated ? "by interpolation " : " ";
         derivation += $"\nDespiked {spike_option}with {args.DespikeWindow} samples and a {args.DespikeThreshold} unit tolerance.";
      }

      // Method names must match exactly; any other value adds no smoothing line.
      if(args.SmoothingMethod == "SavitzkyGolay")
         derivation += $"\nSmoothed by {args.SmoothingMethod} with window sample size {args.Window} and order {args.Order}.";
      else if (args.SmoothingMethod == "Moving Average")
         derivation += $"\nSmoothed by {args.SmoothingMethod} with window sample size {args.Window}.";

      // Non-default scaling is shown with two decimals, e.g. a multiplier of 1.5 prints "X 1.50".
      if(args.Multiplier != 1) derivation += $"\n X {args.Multiplier:F2}";
      if(args.Addend != 0) derivation += $"\n + {args.Addend:F2}";
      return derivation.TrimEnd('\n', '\t');
   }

   /// <summary>
   /// Each line gets a leading tab and a trailing newline, so the result ends in a newline; null
   /// gives an empty string.
   /// </summary>
   private string IndentLines(string? s) {
      var result = "";
      if(s != null)
         foreach(var line in s.Split("\n"))
            result += "\t" + line + "\n";
      return result;
   }

   private void SaveCombinedSeriesValues(DeriveSeriesArgs args, AnalysisSeries newSeries) {
      // With no operands the user is told and nothing is stored.
      if(args.Operands.Count == 0) {
         User.Tell("No series to combine.");
         return;
      }

      // The count and the list use the same filter on deleted readings, so the value array lines
      // up index by index with the readings.
      var count = this.Mag.MagReadings.Readings.Count(mr => !mr.Deleted.HasValue);
      var readings = this.Mag.MagReadings.Readings.Where(mr => !mr.Deleted.HasValue).ToList();
      var combinedSamples = CombineSeriesValues(readings, count, args);
      var magReadingStorage = new DataAccess.MagReadingStorage(Container);
      magReadingStorage.BulkInsertSeriesValues(readings, combinedSamples, newSeries.Id);
   }

   private double[] CombineSeriesValues(IEnumerable<MagReadingVO> readings, int count, DeriveSeriesArgs args) {
      // These defaults make ADD a plain sum of every operand.
      Func<double, MagReadingVO, AnalysisSeries, double> firstOperandOp = (sum, mr, s) => sum + s.GetCorrectedReadingValue(mr);
      Func<double, MagReadingVO, AnalysisSeries, double> laterOperandOp = (sum, mr, s) => sum + s.GetCorrectedReadingValue(mr);
      Func<double, DeriveSeriesArgs, double> finalOp = (sum, a) => sum;
      // Operator names are matched case-insensitively.
      switch(args.Operator.ToUpper()) {
      case "ADD":
         break;
      case "SUBTRACT":
         laterOperandOp = (sum, mr, s) => sum - s.GetCorrectedReadingValue(mr);
         break;
      case "RSS":
         // Sums squares, then takes the root; e.g. 3 and 4 give 5.
         laterOperandOp = firstOperandOp = (sum, mr, s) => sum + Math.Pow(s.GetCorrectedReadingValue(mr), 2);
         finalOp = (sum, a) => Math.Sqrt(sum);
         break;
      case "AVERAGE":
         laterOperandOp = firstOperandOp = (sum, mrs, s) => sum + s.GetCorrectedReadingValue(mrs);
         // Divides the sum by the operand count; e.g. 2, 4 and 6 give 4.
         finalOp = (sum, a) => sum / a.Operands.Count;
         break;
      default:
         User.Tell($"Unexpected operator ({args.Operator}) specified for combining series.");
         // The throw ends the derivation; callers such as AddDerivedSeries report it through their
         // catch.
         throw new Exception($"Unexpected operator ({args.Operator}) specified for combining series.");
      }

      // Needs count to equal the number of readings and at least one operand, since Operands[0] is
      // always read.
      var combinedSamples = new double[count];
      var i = 0;
      foreach(var mr in readings) {
         // The first operand seeds the result through firstOperandOp and every later operand goes
         // through laterOperandOp, so for SUBTRACT the result is first minus the rest; e.g. 10, 3,
         // 2 gives 5.
         var sum = firstOperandOp(0, mr, args.Operands[0]);
         foreach(var s in args.Operands.Skip(1)) sum = laterOperandOp(sum, mr, s);
         combinedSamples[i] = finalOp(sum, args);
         ++i;
      }

      return combinedSamples;
   }

   protected void AddDerivedSeries(object? sArgs) {
      try {
         // Missing arguments, series or original series end the command without a message.
         if(sArgs is not DeriveSeriesArgs args) return;
         var series = args.Series;
         if(series is null) return;
         var originalSeries = args.OriginalSeries;
         if(originalSeries is null) return;
         // Copies the selected series' settings, then resets the flags; Id 0 marks it as new for
         // storage.
         var newSeries = new AnalysisSeries(series) {
            Id = 0,
            DisplayName = args.Name,
            UniqueName = args.Name,
            IsDerived = true,
            IsCorrected = false,
            CanShiftY = true,
            IsVisible = true,
            IsFilled = false,
            IsWrapped = true,
            IsInverted = false,
            Offset = args.Offset,
            Derivation = BuildDerivationForFilter(args, originalSeries),
         };

         var ss = new DataAccess.Storages.SeriesStorage(Container);
         // Create assigns the Id. Values are then read by that Id, and the Id is appended to the
         // name to keep it unique, e.g. "Smooth" with Id 42 becomes "Smooth42".
         if(ss.Create(newSeries)) {
            var nsId = newSeries.Id;
            newSeries.GetValue = mr => mr.GetSeriesValue(nsId).Value;
            newSeries.UniqueName = args.Name + nsId;
         } else {
            User.Tell("Could not create smoothed series.", MessageTypes.Error);
            return;
         }

         ss.Update(newSeries); // save unique name again
         SeriesList.Add(newSeries);
         // The derived series are re-sorted after the new one is added.
         SeriesList.SortDerived();

         var count = this.Mag.MagReadings.Readings.Count(mr => !mr.Deleted.HasValue);
         var readings = this.Mag.MagReadings.Readings.Where(mr => !mr.Deleted.HasValue).ToList();
         // This always combines, even for a single operand; with one operand only firstOperandOp and
         // the final step run.
         var smoothedSamples = CombineSeriesValues(readings, count, args);
         // Combining, then despiking and smoothing, then scaling; e.g. value 10 with multiplier 2
         // and addend 1 becomes 21.
         smoothedSamples = SmoothSeriesValues(args, originalSeries, smoothedSamples);
         smoothedSamples = smoothedSamples.Select(v => v * args.Multiplier + args.Addend).ToArray();
         var magReadingStorage = new DataAccess.MagReadingStorage(Container);
         // Values are stored per reading by matching position in the readings list.
         magReadingStorage.BulkInsertSeriesValues(readings, smoothedSamples, newSeries.Id);
         EventAggregator.GetEvent<SeriesListChangedEvent>().Publish(new SeriesListChangedEventArgs(this));
      }
      catch(Exception ex) {
         User.ShowMessageBox("An error occurred adding a new series\n" + ex.AllMessages(), "Error Adding Series");
      }
   }

   /// <summary> Smooths the samples using the specified parameters. </summary>
   private double[] SmoothSeriesValues(DeriveSeriesArgs args, AnalysisSeries originalSeries, double[] samples) {
      var smoothedSamples = new double[samples.Length];

      // try to remove the spikes
      if (args.WantDespike) {
         // Each median is taken from the unfiltered input, not from values already despiked
         // earlier in the loop.
         for (var i = 0; i < samples.Length; i++)
            smoothedSamples[i] = MedianFilter(samples, i, args.DespikeWindow, args.DespikeThreshold, args.WantSpikeSamplesInterpolated);
      } else // no despike.
         for (var i = 0; i < samples.Length; i++)
                smoothedSamples[i] = samples[i];

      // Changes args.Window itself, e.g. 4 becomes 5, after the derivation text was built.
      if(args.Window % 2 == 0) ++args.Window; // must be odd
      if(args.SmoothingMethod == "None" || string.IsNullOrEmpty(args.SmoothingMethod))
         return smoothedSamples;
      // Despiked samples are the input to the chosen smoothing filter.
      return SmoothSeries(args, smoothedSamples);
   }

   /// <summary>Used for smoothing time series data with Savitzky-Golay or Moving Average filter.</summary>
   private static double[] SmoothSeries(DeriveSeriesArgs args, double[] samples) {
      double[] smoothedSamples;
      // Unknown method names leave the samples unchanged.
      switch(args.SmoothingMethod) {
      case "None":
         smoothedSamples = samples;
         break;
      case "SavitzkyGolay":
         var sgFilter = new SavitzkyGolayFilter2(args.Window, args.Order);
         smoothedSamples = sgFilter.Process(samples); // smooth the data for spikes
         break;
      case "Moving Average":
         var maFilter = new MovingAverageFilter(args.Window);
         smoothedSamples = maFilter.Process(samples);
         break;
      default:
         smoothedSamples = samples;
         break;
      }
      return smoothedSamples;
   }

   /// <summary>
   /// Function to apply a median filter with a threshold on the array of samples
   /// </summary>
   /// <param name="samples">Array of samples.</param>
   /// <param name="i">Index into array of samples.</param>
   /// <param name="windowSize">Median filter window size, at least 3 and made odd.</param>
   /// <param name="threshold">The tolerance value.</param>
   /// <param name="wantInterp">Flag to be true if we should replace the return value for those which is beyond the threshold </param>
   /// <returns></returns>
   public static double MedianFilter(double[] samples, int i, int windowSize, double threshold, bool wantInterp) {
      // Normalises the window to an odd size of at least 3; e.g. 4 becomes 5 and -6 becomes 7.
      windowSize = Math.Abs(windowSize);
      windowSize = Math.Max(3, windowSize); // cannot be smaller than 3
      var halfWindow = windowSize / 2; // get int division rounded down
      windowSize = 2 * halfWindow + 1;
      double[] ws = new double[windowSize];
      double medianVal = double.NaN;
      var hdx = 0;  // actual window size in the filter
      // Near the array ends the window is cut short; e.g. index 0 with window 5 collects only
      // indices 0 to 2, so hdx is 3.
      for(int k = -halfWindow; k <= halfWindow; k++) {
         var idx = i + k;
         if(idx < 0 || idx >= samples.Length)
            continue;
         else
            ws[hdx++] = samples[idx];
      }

      var actual_val = samples[i];
      // Sorts only the filled part. For an even count the upper middle value is taken, e.g. four
      // values pick sorted index 2.
      Array.Sort(ws, 0, hdx);
      medianVal = ws[hdx / 2];

      // Samples further than the threshold from the median are replaced by the median when
      // interpolating, or by NaN otherwise.
      if(Math.Abs(actual_val - medianVal) > threshold) {
         return wantInterp ? medianVal : double.NaN; // is is better to ignore (return double.NaN)
      }
      return actual_val;
   }


}
