/*
 * Holds the settings of one import filter: an on/off flag, a numeric Min/Max range, date-time,
 * date-only and time-only ranges, NaN marker strings and the chosen discard behaviour. The
 * CommunityToolkit source generator turns each [ObservableProperty] field into a property with a
 * change hook. Each range's hooks re-validate both of its ends through a static CustomValidation
 * method that compares the pair on the instance, so errors on either end appear and clear
 * together. A change to a DateTime bound also copies its date into the matching DateOnly bound.
 * The constructors set which discard behaviours are offered and which one is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Import;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace ELREVEX.Views.Import.Filters
{
    public partial class FilterVM : ObservableValidator
    {
        [ObservableProperty]
        protected bool _applyFilter;

        [ObservableProperty]
        [CustomValidation (typeof (FilterVM) , nameof (ValidateMaxMin))]
        protected double _min;

        /// <summary>
        /// Both ends are re-validated so that they stay consistent: with Min 70 and Max 50 both are
        /// flagged, and setting Min to 40 clears both errors.
        /// </summary>
        partial void OnMinChanged ( double value )
        {
            ValidateProperty ( Min , nameof (Min) );
            ValidateProperty ( Max , nameof (Max) );
        }

        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMin ) )]
        protected double _max;

        partial void OnMaxChanged ( double value )
        {
            ValidateProperty ( Min , nameof ( Min ) );
            ValidateProperty ( Max , nameof ( Max ) );
        }

        [ObservableProperty]
        protected bool _rejectOn;

        /// <summary>
        /// Defaults to the end of the current UTC day, and the minimum below defaults to its start;
        /// the initializers bypass the setters, so no hooks run and the DateOnly pair stays null
        /// until a DateTime bound is set through its property.
        /// </summary>
        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinDateTime ) )]
        protected DateTime? _maxDateTime = new DateTime(DateOnly.FromDateTime(DateTime.UtcNow), TimeOnly.MaxValue);

        partial void OnMaxDateTimeChanged ( DateTime? value )
        {
            ValidateProperty ( MinDateTime , nameof ( MinDateTime ) );
            ValidateProperty ( MaxDateTime , nameof ( MaxDateTime ) );
            // Setting the DateTime to null leaves MaxDateOnly at its last value; the copy in turn
            // fires OnMaxDateOnlyChanged.
            if ( MaxDateTime is not null )
            {
                MaxDateOnly = DateOnly.FromDateTime ( MaxDateTime.Value );
            }

        }

        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinDateTime ) )]
        protected DateTime? _minDateTime = new DateTime(DateOnly.FromDateTime(DateTime.UtcNow), TimeOnly.MinValue);

        partial void OnMinDateTimeChanged ( DateTime? value )
        {
            ValidateProperty ( MinDateTime , nameof ( MinDateTime ) );
            ValidateProperty ( MaxDateTime , nameof ( MaxDateTime ) );

            if ( MinDateTime is not null )
            {
                MinDateOnly = DateOnly.FromDateTime ( MinDateTime.Value );
            }
            
        }

        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinDateOnly ) )]
        protected DateOnly? _minDateOnly;
        /// <summary>
        /// DateOnly edits are not copied back to the DateTime pair.
        /// </summary>
        partial void OnMinDateOnlyChanged ( DateOnly? value )
        {
            ValidateProperty ( MinDateOnly , nameof ( MinDateOnly ) );
            ValidateProperty ( MaxDateOnly , nameof ( MaxDateOnly ) );
        }
        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinDateOnly ) )]
        protected DateOnly? _maxDateOnly;
        partial void OnMaxDateOnlyChanged ( DateOnly? value )
        {
            ValidateProperty ( MinDateOnly , nameof ( MinDateOnly ) );
            ValidateProperty ( MaxDateOnly , nameof ( MaxDateOnly ) );
        }



        /// <summary>
        /// Time bounds default to the whole day, from TimeOnly.MinValue to TimeOnly.MaxValue.
        /// </summary>
        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinTimeOnly ) )]
        protected TimeOnly? _minTimeOnly = TimeOnly.MinValue;
        partial void OnMinTimeOnlyChanged ( TimeOnly? value)
        {
            ValidateProperty ( MinTimeOnly , nameof ( MinTimeOnly ) );
            ValidateProperty ( MaxTimeOnly , nameof ( MaxTimeOnly ) );

        }

        [ObservableProperty]
        [CustomValidation ( typeof ( FilterVM ) , nameof ( ValidateMaxMinTimeOnly ) )]
        protected TimeOnly? _maxTimeOnly = TimeOnly.MaxValue;
        partial void OnMaxTimeOnlyChanged ( TimeOnly? value )
        {
            ValidateProperty ( MinTimeOnly , nameof ( MinTimeOnly ) );
            ValidateProperty ( MaxTimeOnly , nameof ( MaxTimeOnly ) );

        }

        /// <summary>
        /// The checked value is ignored; both ends are read from the instance, and equal ends pass.
        /// </summary>
        public static ValidationResult? ValidateMaxMin (double val , ValidationContext context )
        {
            var x = ( FilterVM ) context.ObjectInstance;
            if ( x.Min > x.Max )
            {
                return new ValidationResult ( "Min value must be smaller than Max value" );
            }
            else 
                return ValidationResult.Success;
        }
        /// <summary>
        /// A lifted comparison on nullables is false when either end is null, so a missing bound
        /// always passes; the DateOnly and TimeOnly checks below behave the same way.
        /// </summary>
        public static ValidationResult? ValidateMaxMinDateTime ( DateTime? val , ValidationContext context )
        {
            var x = ( FilterVM ) context.ObjectInstance;
            var min = x.MinDateTime;
            var max = x.MaxDateTime;
            if ( min > max )
            {
                return new ValidationResult ( "Min value must be smaller than Max value" );
            }
            else
                return ValidationResult.Success;
        }
        public static ValidationResult? ValidateMaxMinDateOnly ( DateOnly? val , ValidationContext context )
        {
            var x = ( FilterVM ) context.ObjectInstance;
            var min = x.MinDateOnly;
            var max = x.MaxDateOnly;
            if ( min > max )
            {
                return new ValidationResult ( "Min value must be smaller than Max value" );
            }
            else
                return ValidationResult.Success;
        }
        public static ValidationResult? ValidateMaxMinTimeOnly ( TimeOnly? val , ValidationContext context )
        {
            var x = ( FilterVM ) context.ObjectInstance;
            var min = x.MinTimeOnly;
            var max = x.MaxTimeOnly;
            if ( min > max )
            {
                return new ValidationResult ( "Min value must be smaller than Max value" );
            }
            else
                return ValidationResult.Success;
        }
        /// <summary>
        /// Has no initializer, so NaNValues is null until assigned.
        /// </summary>
        [ObservableProperty]
        protected ObservableCollection<string> _naNValues;

        /// <summary>
        /// This default list is built before either constructor body runs, and the body may replace
        /// it.
        /// </summary>
        public ObservableCollection<ImportFilterBehavior> FilterBehaviourOptions { get; set; } = new ()
        {
            ImportFilterBehavior.DiscardReading(),
            ImportFilterBehavior.DiscardLine()
        };

        [ObservableProperty]
        private ImportFilterBehavior _selectedFilterBehaviour;

        public FilterVM ( bool isOnlyLineFilter = false )
        {
            // A line-only filter offers just DiscardLine; otherwise the two default entries stay
            // and DiscardReading, the first, is selected.
            if(isOnlyLineFilter)
                FilterBehaviourOptions = new (){ImportFilterBehavior.DiscardLine()};
            SelectedFilterBehaviour = FilterBehaviourOptions[0];
        }
        /// <summary>
        /// Renames the discard-reading behaviour to the sensor name; defaultToDiscardLine selects
        /// index 1, DiscardLine, instead of index 0.
        /// </summary>
        public FilterVM ( string sensorName , bool defaultToDiscardLine = false)
        {
            var f = ImportFilterBehavior.DiscardReading();
            f.Name = sensorName;
            FilterBehaviourOptions = new()
            {
                f,
                ImportFilterBehavior.DiscardLine()
            };
            if ( defaultToDiscardLine )
                SelectedFilterBehaviour = FilterBehaviourOptions[1];
            else
                SelectedFilterBehaviour = FilterBehaviourOptions[0];
        }
    }
}
