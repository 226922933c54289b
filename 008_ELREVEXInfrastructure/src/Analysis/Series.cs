/*
 * Holds one plotted series' state: identity, labels, sensor binding, scaling, flags and drawing
 * colours. Most setters go through the inherited SetProperty. Colour changes rebuild the brushes
 * and then the pen; brushes not yet built are created and frozen on first read. Two series are
 * equal when they are the same object or share a positive Id. HasSameProperty and GetHashCode
 * instead use slot, sensor type and property name. The SmoothingMethods constants are the
 * config-file strings for smoothing choices.
 */
using ELREVEX.Infrastructure.Mag;
using System;
using System.Windows.Media;

namespace ELREVEX.Infrastructure.Analysis
{
    public class Series : DomainEntity, IEquatable<Series>
    {
        int _id = 0;
        /// <summary>
        /// Hides the inherited Id. Equality needs Id greater than 0, so a series still at the
        /// default 0 equals only itself.
        /// </summary>
        public new int Id { get => _id; set => SetProperty(ref _id, value); }

        DateTime _modified;
        DateTime _created;
        public DateTime Modified { get => _modified; set => SetProperty(ref _modified, value); }
        public DateTime Created { get => _created; set => SetProperty(ref _created, value); }

        string _name;
        public string Name { get { return _name; } set => SetProperty(ref _name, value); }

        string _displayName;
        public string DisplayName { get { return _displayName; } set => SetProperty(ref _displayName, value); }

        string _uniqueName = "";
        public string UniqueName { get { return _uniqueName; } set => SetProperty(ref _uniqueName, value); }

        string _propertyName = "";
        public string PropertyName { get { return _propertyName; } set => SetProperty(ref _propertyName, value); }

        string _note = "";
        public string Note { get => _note; set => SetProperty(ref _note, value); }

        string _derivation = "";
        public string Derivation { get => _derivation; set => SetProperty(ref _derivation, value); }

        Offset3D _offset;
        public Offset3D Offset { get => _offset; set => SetProperty(ref _offset, value); }

        private SensorType _sensorType = SensorType.None;
        public SensorType SensorType { get => _sensorType; set => SetProperty(ref _sensorType, value); }

        int _slotId = Mag.SlotId.None;
        public int SlotId { get => _slotId; set => SetProperty(ref _slotId, value); }

        string _units = null;
        public string Units { get => _units; set => SetProperty(ref _units, value); }

        bool _canBeCorrected = false;
        bool _isCorrected = false;
        public bool IsCorrected { get => _isCorrected; set => SetProperty(ref _isCorrected, value); }

        /// <summary>
        /// Standard .NET numeric format with one decimal place, so 1234.56 shows as "1,234.6" under
        /// a culture that groups thousands with commas.
        /// </summary>
        string _formatString = "N1";
        public string FormatString { get => _formatString; set => SetProperty(ref _formatString, value); }

        bool _isSelected = false;
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        double _highlightThickness;
        public double HighlightThickness { get => _highlightThickness; set => SetProperty(ref _highlightThickness, value); }

        bool _isHighlighted = false;
        public bool IsHighlighted { get => _isHighlighted; set => SetProperty(ref _isHighlighted, value); }

        /// <summary>
        /// Starting values give scale factors of 1 and no vertical shift; the double-taking
        /// constructor overrides only the default full scale.
        /// </summary>
        double _defaultFullScaleY = 1;
        double _fullScale = 1;
        double _scaleY = 1;
        bool _canShiftY = false;
        double _shiftY;
        double _defaultShiftY = 0;
        bool _isVisible = false;
        bool _isInverted = false;
        bool _isWrapped = false;
        bool _isFilled = false;
        public double FullScale { get => _fullScale; set => SetProperty(ref _fullScale, value); }
        public double ScaleY { get => _scaleY; set => SetProperty(ref _scaleY, value); }
        public double ShiftY { get => _shiftY; set => SetProperty(ref _shiftY, value); }
        public double DefaultFullScaleY { get => _defaultFullScaleY; set => SetProperty(ref _defaultFullScaleY, value); }
        public double DefaultShiftY { get => _defaultShiftY; set => SetProperty(ref _defaultShiftY, value); }
        public bool IsVisible
        {
            get => _isVisible;
            // SetProperty runs first so that IsSelected copies the new value; hiding a series
            // therefore also deselects it.
            set
            {
                SetProperty(ref _isVisible, value);
                IsSelected = IsVisible;
            }
        }
        public bool IsInverted { get => _isInverted; set => SetProperty(ref _isInverted, value); }
        public bool IsWrapped { get => _isWrapped; set => SetProperty(ref _isWrapped, value); }
        public bool IsFilled { get => _isFilled; set => SetProperty(ref _isFilled, value); }
        public bool CanShiftY { get => _canShiftY; set => SetProperty(ref _canShiftY, value); }
        bool _isDerived = false;
        public bool IsDerived { get => _isDerived; set => SetProperty(ref _isDerived, value); }

        protected Color _penColor;
        protected Color _fillColor;
        protected Color _highlightColor;

        /// <summary>
        /// The field is written directly, without SetProperty. UpdateBrushes must run before
        /// UpdatePen so the new pen picks up the new PenBrush.
        /// </summary>
        public Color PenColor { get => _penColor; set { _penColor = value; UpdateBrushes(); UpdatePen(); } }
        /// <summary>
        /// Rebuilds all three brushes, not only Fill, because UpdateBrushes always recreates every
        /// brush.
        /// </summary>
        public Color FillColor { get => _fillColor; set { _fillColor = value; UpdateBrushes(); } }
        public Color HighlightColor { get => _highlightColor; set { _highlightColor = value; UpdateBrushes(); } }

        double penThickness = 1;
        /// <summary>
        /// Only the pen depends on thickness, so the brushes are left as they are.
        /// </summary>
        public double PenThickness { get => penThickness; set { penThickness = value; UpdatePen(); } }

        private Pen pen;
        /// <summary>
        /// A frozen Pen cannot be changed afterwards, so every change to colour, thickness or dash
        /// style builds a new pen through UpdatePen.
        /// </summary>
        public Pen Pen { get => pen; private set { SetProperty(ref pen, value); pen.Freeze(); } }

        private DashStyle _penDashStyle = DashStyles.Solid;
        public DashStyle PenDashStyle { get => _penDashStyle; set { SetProperty(ref _penDashStyle, value); UpdatePen(); } }


        /// <summary>
        /// Each assignment goes through a brush setter, which writes the brush's colour back into
        /// its colour field, so the colours end up unchanged. The PenBrush setter also rebuilds the
        /// pen.
        /// </summary>
        protected virtual void UpdateBrushes()
        {
            PenBrush = new SolidColorBrush(PenColor);
            HighlightBrush = new SolidColorBrush(HighlightColor);
            Fill = new SolidColorBrush(FillColor);
        }

        private SolidColorBrush _fill;
        /// <summary>
        /// The getter returns the cached brush, or builds a frozen one from FillColor if none
        /// exists yet. The setter stores the brush and then copies its colour into _fillColor,
        /// keeping the colour and the brush matched.
        /// </summary>
        public SolidColorBrush Fill { get => GetBrush(FillColor, ref _fill); set { SetProperty(ref _fill, value); SetProperty(ref _fillColor, _fill.Color, nameof(Fill)); } }

        private SolidColorBrush _highlightBrush;
        public SolidColorBrush HighlightBrush { get => GetBrush(_highlightColor, ref _highlightBrush); set { SetProperty(ref _highlightBrush, value); SetProperty(ref _highlightColor, _highlightBrush.Color, nameof(HighlightBrush)); } }

        private SolidColorBrush _penBrush;
        /// <summary>
        /// Like Fill, but setting it also rebuilds the pen, because the pen is built from this
        /// brush.
        /// </summary>
        public SolidColorBrush PenBrush { get => GetBrush(_penColor, ref _penBrush); set { SetProperty(ref _penBrush, value); SetProperty(ref _penColor, _penBrush.Color, nameof(PenBrush)); UpdatePen(); } }

        protected virtual void UpdatePen()
        {
            // Reading PenBrush may create the brush on first use; assigning Pen freezes the
            // result.
            Pen = new Pen(PenBrush, PenThickness) { DashStyle = _penDashStyle };
        }

        public Series()
        {
        }

        public Series(double defaultFullScaleY)
        {
            _defaultFullScaleY = defaultFullScaleY;
        }

        /// <summary>
        /// Stores newBrush, copies its colour into the given colour field when they differ, then
        /// freezes the caller's brush object itself. newBrush must not be null, because its Color
        /// is read straight away.
        /// </summary>
        protected void SetBrush(SolidColorBrush newBrush, ref SolidColorBrush brush, ref Color color)
        {
            brush = newBrush;
            if (color != brush.Color)
            {
                color = brush.Color;
            }

            brush.Freeze();
        }

        /// <summary>
        /// Builds and freezes a brush only when the cache is null. Later colour changes do not
        /// touch a cached brush; only the setters or UpdateBrushes replace it.
        /// </summary>
        protected SolidColorBrush GetBrush(Color color, ref SolidColorBrush brush)
        {
            if (brush is null)
            {
                brush = new SolidColorBrush(color);
                brush.Freeze();
            }

            return brush;
        }

        /// <summary>
        /// Two different instances with Id 7 are equal, but two with Id 0 are not. A non-null
        /// argument is assumed; the == operator checks for nulls before calling this.
        /// </summary>
        public bool Equals(Series series)
        {
            return ReferenceEquals(series, this) || (Id == series.Id && Id > 0);
        }

        public bool HasSameProperty(Series series)
        {
            // Uses the overloaded ==, so a series with the same positive Id also counts as
            // matching.
            if (this == series)
            {
                return true;
            }

            // Example: two unsaved series, both Id 0, on the same slot, sensor type and property
            // name are not Equal, but they do have the same property.
            return SlotId == series.SlotId && SensorType == series.SensorType && PropertyName == series.PropertyName;
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the result comes from Equals(Series).
        /// </summary>
        public static bool operator ==(Series series, Series other)
        {
            if (series is null && other is null)
            {
                return true;
            }

            if (series is null || other is null)
            {
                return false;
            }

            return series.Equals(other);
        }

        public static bool operator !=(Series series, Series other)
        {
            if (series is null && other is null)
            {
                return false;
            }

            if (series is null || other is null)
            {
                return true;
            }

            return !series.Equals(other);
        }

        public override bool Equals(object obj)
        {
            // obj is typed as object, so this is a plain reference comparison, not the overloaded
            // operator.
            if (obj == this)
            {
                return true;
            }

            return obj is Series series ? Equals(series) : false;
        }

        /// <summary>
        /// Hashes the three fields that HasSameProperty compares, not Id.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(SlotId, SensorType, PropertyName);
    }


    /// <summary>
	/// Constants that define the SETTINGS/SMOOTHING tags in config file.
	/// </summary>
	public class SmoothingMethods
	{
		/// <summary>
		/// Use Savitzky-Golay algorithm.
		/// </summary>
		public const string SavitzkyGolay = "SavitzkyGolay";

		/// <summary>
		/// Use simple moving average algorithm.
		/// </summary>
		public const string MovingAverage = "Moving Average";

		/// <summary>
		/// Use infinite impulse response algorithm.
		/// </summary>
		public const string IIR = "IIR";

		/// <summary>
		/// Use Butterworth algorithm.
		/// </summary>
		public const string Butterworth = "Butterworth";

		/// <summary>
		/// Use finite impulse response algorithm.
		/// </summary>
		public const string FIR = "FIR";

		/// <summary>
		/// Use no smoothing.
		/// </summary>
		public const string None = "None";
	}
}
