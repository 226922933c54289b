/*
 * Holds one angle as a double Value in degrees, together with degree, minute and second text
 * inputs, and keeps the two in step. Setting Value or calling SetFormat rewrites the three inputs
 * in the selected layout, raises their change notifications and validates them all. Editing an
 * input validates it and, if no property has errors and all three inputs parse, rebuilds Value
 * from them. That in turn rewrites the inputs through OnValueChanged. The maximum passed to the
 * constructor bounds the degrees input in both directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.Location
{
    public partial class LatLonViewModel : ObservableValidator
    {
        /// <summary>
        /// Upper bound on the absolute degrees input; for example, 90 lets -90 through 90 pass
        /// validation and rejects 90.5.
        /// </summary>
        private readonly double _maximumDegrees;

        private string _degreesInput = "0";
        private string _minutesInput = "0";
        private string _secondsInput = "0";
        private DMSEntry.AngleFormat _selectedFormat = DMSEntry.AngleFormat.Deg;

        public LatLonViewModel(double maximumDegrees)
        {
            _maximumDegrees = maximumDegrees;
        }

        public double MaximumDegrees => _maximumDegrees;

        [ObservableProperty] private double _value;

        /// <summary>
        /// The generated Value setter calls this only when the value actually changes, so after an
        /// accepted edit the inputs are rewritten from Value rather than kept as typed.
        /// </summary>
        partial void OnValueChanged(double value)
        {
            SetFormat(SelectedFormat);
        }

        [CustomValidation(typeof(LatLonViewModel), nameof(ValidateDegreesInput))]
        public string DegreesInput
        {
            get => _degreesInput;
            set
            {
                // Passing true validates only this property; an unchanged value or an error on it
                // stops here, so Value keeps its last good number.
                if (!SetProperty(ref _degreesInput, value, true)) return;
                if (GetErrors(nameof(DegreesInput)).Any()) return;
                TryUpdateValue();
            }
        }

        [CustomValidation(typeof(LatLonViewModel), nameof(ValidateMinutesInput))]
        public string MinutesInput
        {
            get => _minutesInput;
            set
            {
                if (!SetProperty(ref _minutesInput, value, true)) return;
                if (GetErrors(nameof(MinutesInput)).Any()) return;
                TryUpdateValue();
            }
        }

        [CustomValidation(typeof(LatLonViewModel), nameof(ValidateSecondsInput))]
        public string SecondsInput
        {
            get => _secondsInput;
            set
            {
                if (!SetProperty(ref _secondsInput, value, true)) return;
                if (GetErrors(nameof(SecondsInput)).Any()) return;
                TryUpdateValue();
            }
        }

        public DMSEntry.AngleFormat SelectedFormat
        {
            get => _selectedFormat;
            set => SetProperty(ref _selectedFormat, value);
        }

        /// <summary>
        /// In DMM or DMS the degrees must parse as an int, so 12.5 fails there; in every format the
        /// number must lie within plus or minus MaximumDegrees.
        /// </summary>
        public static ValidationResult? ValidateDegreesInput(string? value, ValidationContext context)
        {
            var instance = (LatLonViewModel)context.ObjectInstance;

            // Only the DDD format may have fractional degrees.
            if (!ReferenceEquals(instance.SelectedFormat, DMSEntry.AngleFormat.Deg)
                && !int.TryParse(value, out _))
            {
                return new ValidationResult("The degrees must be a valid whole number.");
            }

            if (!double.TryParse(value, out var degreesValue))
            {
                return new ValidationResult("The degrees must be a valid number.");
            }

            if (degreesValue < -1*instance.MaximumDegrees || degreesValue > instance.MaximumDegrees)
            {
                return new ValidationResult($"The degrees must be between -{instance.MaximumDegrees} and {instance.MaximumDegrees}.");
            }
            return ValidationResult.Success;
        }

        public static ValidationResult? ValidateMinutesInput(string? value, ValidationContext context)
        {
            var instance = (LatLonViewModel)context.ObjectInstance;

            // Only the DMM format may have fractional minutes.
            if (!ReferenceEquals(instance.SelectedFormat, DMSEntry.AngleFormat.Ddm)
                && !int.TryParse(value, out _))
            {
                return new ValidationResult("The minutes must be a valid whole number.");
            }

            if (!double.TryParse(value, out var minutesValue))
            {
                return new ValidationResult("The minutes must be a valid number.");
            }

            // Minutes run from 0 up to but excluding 60, so 59.99 passes and 60 fails.
            if (minutesValue< 0 || minutesValue >= 60)
            {
                return new ValidationResult("The minutes must be between 0 and 60.");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Unlike the other two validators, this one ignores the selected format, so fractional
        /// seconds are accepted in any format.
        /// </summary>
        public static ValidationResult? ValidateSecondsInput(string? value, ValidationContext context)
        {
            if (!double.TryParse(value, out var secondsValue))
            {
                return new ValidationResult("The seconds must be a valid number.");
            }

            if (secondsValue < 0 || secondsValue >= 60)
            {
                return new ValidationResult("The seconds must be between 0 and 60.");
            }

            return ValidationResult.Success;
        }

        public void UpdateFromValue()
        {
        }

        /// <summary>
        /// The backing fields are written directly so the input setters, and with them
        /// TryUpdateValue, do not run; SetFormat raises the change notifications afterwards.
        /// </summary>
        public void SetDdd(double value)
        {
            _degreesInput = value.ToString("0.########", CultureInfo.CurrentCulture);
            _minutesInput = "0";
            _secondsInput = "0";

        }

        public void SetDmm(double value)
        {
            value.ToDecimalMinutes(out var degrees, out var minutes);
            _degreesInput = degrees.ToString("0.########", CultureInfo.CurrentCulture);
            _minutesInput = minutes.ToString("0.######", CultureInfo.CurrentCulture);
            _secondsInput = "0";
        }

        public void SetDms(double value)
        {
            value.DegreesToDms(out var degrees, out var minutes, out var seconds);
            _degreesInput = degrees.ToString("0.########", CultureInfo.CurrentCulture);
            _minutesInput = minutes.ToString("0.######", CultureInfo.CurrentCulture);
            _secondsInput = seconds.ToString("0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A format whose Id matches none of the three known ones throws after SelectedFormat is
        /// stored but before any notification. Otherwise the fields are rewritten, notified, then
        /// all revalidated, so errors from the previous format clear or appear.
        /// </summary>
        public void SetFormat(DMSEntry.AngleFormat format)
        {
            SelectedFormat = format;

            var id = format.Id;
            if (id == DMSEntry.AngleFormat.Deg.Id)
            {
                SetDdd(Value);
            }
            else if (id == DMSEntry.AngleFormat.Ddm.Id)
            {
                SetDmm(Value);
            }
            else if (id == DMSEntry.AngleFormat.Dms.Id)
            {
                SetDms(Value);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(format));
            }

            OnPropertyChanged(nameof(DegreesInput));
            OnPropertyChanged(nameof(MinutesInput));
            OnPropertyChanged(nameof(SecondsInput));

            Validate();
        }

        private bool TryUpdateValue()
        {
            // An error on any property, not just the edited one, blocks the update. All three
            // inputs are parsed with the current culture, which matches how SetDdd, SetDmm and
            // SetDms format them.
            if (HasErrors) return false;
            if (!double.TryParse(DegreesInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var degrees) ||
                !double.TryParse(MinutesInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var minutes) ||
                !double.TryParse(SecondsInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var seconds))
                return false;
            // Assigning Value fires OnValueChanged, which rewrites the inputs from the new number
            // when it differs from the old one.
            Value = AngleExtensions.DegreesFromDms(ref degrees, degrees, minutes, seconds);
            return true;
        }

        public void Validate()
        {
            ValidateAllProperties();
        }
    }
}
