/*
 * Configures how one source CSV column maps onto a sensor reading property for import. When
 * VoPropertyInfo is set, the generated change hook rebuilds FormatOptions. It starts from the
 * property's own options and adds a list chosen by the property's type: generated date, time and
 * date-time pattern sets, boolean styles, decimal or coordinate formats, integers or plain
 * strings. It then selects the first option as FormatVM. VoMap supplies the CsvHelper class map,
 * ignoring Id and stamping every record with a fixed slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper.Configuration;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.Import;

public partial class VoMap<T> : ClassMap<T> where T : SensorReadingVO
   {
   public int SlotId { get; }

   /// <summary>
   /// The exposed SlotId and the mapped SlotId column both come from this argument, so every record
   /// read with this map gets that slot whatever the CSV holds; Id is never read from the file.
   /// </summary>
   public VoMap (int slotId)
      {
      this.Map(x => x.Id).Ignore();
      this.SlotId = slotId;
      this.Map(x => x.SlotId).Constant(slotId);
      }
   }

[Serializable]
public partial class ImportColumnViewModel : ObservableObject
   {
        /// <summary>
        ///  The properties that the column in the source CSV can be mapped into.
        /// </summary>
        [JsonIgnore]
        [ObservableProperty]
        private PropInfoVM _voPropertyInfo;

        [ObservableProperty]
        private CsvHeader _sourceCSVHeader;

        /// <summary>
        /// Gets or sets the index of the slot list (0 based) for addressing a specific logged data source. (e.g.: <c>SlotIndex"Depth 2"</c>)
        /// </summary>
        [ObservableProperty]
        private int _slotId;

    /// <summary>
    /// Builds three FormatVM groups (day-month-year, month-day-year, year-month-day). Each holds
    /// every combination of 2 day, 4 month and 3 year tokens with 3 separators, the same separator
    /// in both positions, giving 2×4×3×3 = 72 patterns per group, for example d/M/yy.
    /// </summary>
    protected ObservableCollection<FormatVM> CreateDateFormats ()
        {
            // DateOnly values
            // get all the combinations of d-m-y format.
            var dMyFormats = new ObservableCollection<FormatVM>();

                List<string> DMYcombinations = new List<string>();
                List<string> MDYcombinations = new List<string>();
                List<string> YMDcombinations = new List<string>();
                string[] separators = new string[] { "/", "-", "." };
                string[] dayFormats = new string[] { "d", "dd" };
                string[] monthFormats = new string[] { "M", "MM", "MMM", "MMMM" };
                string[] shortYearFormats = new string[] {  "yy", "yyy", "yyyy" }; // 2, 3 and 4 digit year formats of .NET


                foreach (var dayFormat in dayFormats)
                   foreach (var monthFormat in monthFormats)
                      foreach (var shortYear in shortYearFormats)
                        {
                        foreach (var separator in separators)
                           {
                           // Inserting at index 0 reverses the generation order, so the last
                           // combination built, dd.MMMM.yyyy (MMMM.dd.yyyy and yyyy.MMMM.dd in the
                           // other lists), ends up first in each array.
                           DMYcombinations.Insert(0, $"{dayFormat}{separator}{monthFormat}{separator}{shortYear}");
                           MDYcombinations.Insert(0, $"{monthFormat}{separator}{dayFormat}{separator}{shortYear}");
                           YMDcombinations.Insert(0, $"{shortYear}{separator}{monthFormat}{separator}{dayFormat}");
                           }
                        }


                // All three groups allow leading and trailing whitespace and set no Converter
                // here.
                dMyFormats.Add(new FormatVM { Name="Day Month Year", DateTimeStyles = System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, Formats = DMYcombinations.ToArray() });
                dMyFormats.Add(new FormatVM { Name="Month Day Year", DateTimeStyles = System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, Formats = MDYcombinations.ToArray() });
                dMyFormats.Add(new FormatVM { Name="Year Month Day", DateTimeStyles = System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, Formats = YMDcombinations.ToArray() });
                return dMyFormats;
        }

        protected void CreateTimeFormats ()
            {
            }

        /// <summary>
        /// Produces one FormatVM per date group that has a non-null Formats array, named after that
        /// group and using CustomDateTimeConverter. Its patterns join every date pattern by a space
        /// to every time pattern, with the date pattern in the outer loop. With 72 date patterns
        /// and the 8 24h-clock patterns, each group gets 576 strings, the first being "dd.MMMM.yyyy
        /// HH:mm:ss.fff".
        /// </summary>
        protected ObservableCollection<FormatVM> CreateDateTimeFormats (ObservableCollection<FormatVM> dateFormats, ObservableCollection<FormatVM> timeFormats)
            {
            var dateTimeFormats = new ObservableCollection<FormatVM>();
            // combine each date format with each time format.
            foreach (var datefrmt in dateFormats)
                {
                if (datefrmt.Formats is null)
                    continue;

                var dateTimeFormat = new FormatVM { Name = datefrmt.Name, Converter = new TypeConverters.CustomDateTimeConverter() };
                List<string> combinations = new List<string>();
                foreach (var dateFrmtStr in datefrmt.Formats)
                    {
                    // Time groups with null Formats contribute nothing; the flattened sequence is
                    // re-enumerated for each date pattern.
                    var allTimeFrmts = timeFormats.Where(x=>x.Formats is not null).SelectMany(x=>x.Formats!);
                    foreach (var timefrmt in allTimeFrmts)
                        combinations.Add(dateFrmtStr + " " + timefrmt);
                    }
                dateTimeFormat.Formats = combinations.ToArray();
                dateTimeFormats.Add(dateTimeFormat);
                }
            return dateTimeFormats;
            }
    
    public ObservableCollection<FormatVM> _dateFormats = new();

    /// <summary>
    /// A single 24-hour group: one to three fractional-second digits or none, with and without
    /// colons. It also supplies the time half of every generated date-time pattern.
    /// </summary>
    public ObservableCollection<FormatVM> _timeFormats = new()
        {
            new FormatVM { Name = "24h Clock", Converter = new CsvHelper.TypeConversion.TimeOnlyConverter(), DateTimeStyles = System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite, 
                Formats = new [] {
                    "HH:mm:ss.fff", "HH:mm:ss.ff", "HH:mm:ss.f", "HH:mm:ss", 
                    "HHmmss.fff", "HHmmss.ff", "HHmmss.f", "HHmmss" 
                }
            },
        };
    
    public ObservableCollection<FormatVM> _dateTimeFormats = new();

    /// <summary>
    /// Only the T/F entry overrides the true and false strings, and only the last two set
    /// converters; the other entries leave parsing to CsvHelper's own handling.
    /// </summary>
    public ObservableCollection<FormatVM> _booleanFormats = new()
        {
            // CSVHelper handles this automatically.  https://joshclose.github.io/CsvHelper/examples/type-conversion/default-conversion-behavior/
            new FormatVM () { Name = "Binary (1/0)" },
            new FormatVM () { Name = "Short Form (T/F)", BooleanTrueValues = new List<string>() { "T" }, BooleanFalseValues = new List<string>() { "F" }},
            new FormatVM () { Name = "Long Form (True/False)" },
            new FormatVM () { Name = "Any Value is True", Converter = new TypeConverters.AnyValIsTrueBoolConverter() },
            new FormatVM () { Name = "Any Value is False", Converter = new TypeConverters.AnyValIsFalseBoolConverter() }
        };

    [ObservableProperty]
    public ObservableCollection<FormatVM> _formatOptions = new();

    [ObservableProperty]
    private FormatVM _formatVM = new();

    /// <summary>
    /// Whether the source field is of fixed length.
    /// </summary>
    [ObservableProperty]
    private bool _isFixedLength;

    [ObservableProperty]
    private bool _isLocked;

    #region OnVoPropertyInfoChanged
    /// <summary>
    /// Runs whenever VoPropertyInfo changes; a null value returns early and leaves the previous
    /// options and selection as they were.
    /// </summary>
    partial void OnVoPropertyInfoChanged(PropInfoVM value)
        {
            if (value is null)
            {
                return;
            }

            // configure the lists of formats for the various conversions available
            // clear out any leftover VMs
            this.FormatOptions.Clear();

        // the provided formats are specific to the VM
        if (value.FormatOptions.Any())
            this.FormatOptions.AddRange(value.FormatOptions);

        // If this is not a standard type conversion with multiple options, use the built-in format from CSVHelper
        var propType = value.PropInfo.PropertyType.UnderlyingSystemType;

            if (propType is not null)
            {
                if (propType == typeof(DateTime))
                {
                    // The date-time list is regenerated from fresh date groups on every change,
                    // then Unix Time and a pattern-less Custom entry are appended after the three
                    // combined groups.
                    this._dateTimeFormats = CreateDateTimeFormats(CreateDateFormats(), this._timeFormats);
                    this._dateTimeFormats.Add(new FormatVM { Name = "Unix Time", Converter = new UnixTimeSecondsConverter() });
                    this._dateTimeFormats.Add(new FormatVM { Name = "Custom" });

                    this.FormatOptions.AddRange(this._dateTimeFormats);
                }
                else if (Nullable.GetUnderlyingType(value.PropInfo.PropertyType) == typeof(DateOnly))
                {
                    // Date only - no time specified
                    this._dateFormats = CreateDateFormats();
                    // Custom carries no patterns, unlike the generated groups before it.
                    this._dateFormats.Add(new FormatVM { Name = "Custom" });
                    this.FormatOptions.AddRange(this._dateFormats);
                }
                else if (Nullable.GetUnderlyingType(value.PropInfo.PropertyType) == typeof(TimeOnly))
                {
                    // Copies the shared time groups into a new collection, so appending Custom
                    // does not alter _timeFormats itself.
                    var _lasFormats = new ObservableCollection<FormatVM>(this._timeFormats)
                    {
                        new FormatVM { Name = "Custom" }
                    };
                this.FormatOptions.AddRange(_lasFormats);
            }
            else if (propType == typeof(bool))
                {
                this.FormatOptions.AddRange(this._booleanFormats);
            }
            else if (propType == typeof(double))  // aka System.Double
            {
                // CsvHelper automatically parses several numeric styles -- https://joshclose.github.io/CsvHelper/examples/type-conversion/the-csv-is-formatted-ambiguously/
                // Default format is "1234.5678"
                var propName = value.PropInfo.Name;
                if (propName == "Latitude" || propName == "Longitude"
                    || propName == "StartLatitude" || propName == "StartLongitude"
                    || propName == "EndLatitude" || propName == "EndLongitude")
                    {
                    // Assigning a new collection here, rather than adding to it, drops any options
                    // copied from value.FormatOptions above, so coordinate properties get only the
                    // two degree formats.
                    this.FormatOptions = new ObservableCollection<FormatVM>
                    {
                        new Formats.DecimalDegreeFormatVM(),
                        new Formats.DegreeDecimalMinuteNmeaFormatVM()
                    };
                    }
                else
                    {
                    // Non-coordinate doubles likewise end up with the single Decimal option using
                    // CsvHelper's DoubleConverter.
                    this.FormatOptions = new ObservableCollection<FormatVM>
                    {
                        new FormatVM { Name="Decimal",
                                        Converter = new CsvHelper.TypeConversion.DoubleConverter() }
                    };
                }
            }
            else if (propType == typeof(int))  // aka System.Int32
            {
                // Appended rather than assigned, so any VM-provided options stay ahead of Integer
                // in the list.
                this.FormatOptions.Add(new FormatVM { Name = "Integer", Converter = new TypeConverters.TruncateToIntConverter() });
            }
            else if (propType == typeof(string))  // aka System.String
            {
                // Strings also get a replaced collection holding only Alphanumeric, which has no
                // converter or patterns.
                this.FormatOptions = new ObservableCollection<FormatVM>
                {
                    new FormatVM { Name = "Alphanumeric" } // I.e., a String = The value matches the specified value.
                };
            }
        }


        // The first option becomes the default selection, so VM-provided options win wherever they
        // were kept; an empty list yields a new blank FormatVM, leaving FormatVM non-null.
        this.FormatVM = this.FormatOptions.FirstOrDefault(new FormatVM());
        }
    #endregion
    }
