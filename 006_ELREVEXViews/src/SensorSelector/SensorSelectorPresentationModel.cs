/*
 * Holds a magnetometer sensor selection as WPF dependency properties and converts it to and from
 * the MagStructure held by the injected IMag. Picking a preset runs ApplyMagPreset, which fills
 * the properties from that preset. Save builds a new structure from the preset plus this model's
 * GPS, altimeter, frame, span and connection choices, and assigns it to Mag.Structure. Whenever
 * Mag reports a Structure change, LoadFromMag copies the structure back into the properties. The
 * IsSaving and IsUpdating flags keep these two directions apart: a reload is skipped while a save
 * runs, and a load neither saves nor applies a preset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.MagArray;
using ELREVEX.Model;
using ELREVEX.Views.SensorSelector.GradiometerOptions.SSGrad;
using ELREVEX.Views.Validation;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.SensorSelector
{
    /// <summary>
    /// Because this derives from DependencyObject, its properties can be bound, and WPF runs each
    /// change callback only when the stored value actually changes. Every setter, including those
    /// reached from Mag_PropertyChanged, must run on the thread that created the instance.
    /// </summary>
    public class SensorSelectorPresentationModel : DependencyObject, ISensorSelectorPresentationModel, IValidationControl
    {
        protected IEventAggregator EventAggregator;
        /// <summary>
        /// True only while Save assigns the new structure and resets the layback. LoadFromMag
        /// checks it, so any Structure notification raised during that window does not reload.
        /// </summary>
        protected bool IsSaving;
        /// <summary>
        /// True while UpdateThis copies a structure into the properties. Save and
        /// OnSelectedMagPresetChanged return early while it is set, so callbacks fired by the copy
        /// cannot write back or apply a preset.
        /// </summary>
        private bool IsUpdating;

        private ISensorSelectorView view;

        public string Name { get; set; }

        /// <summary>
        /// Fills the preset and frame lists and subscribes to Mag. It does not read Mag.Structure
        /// itself, so the properties keep their registered defaults until LoadFromMag runs or Mag
        /// raises a Structure change.
        /// </summary>
        public SensorSelectorPresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IMag mag)
        {
            Container = container;
            EventAggregator = eventAggregator;
            this.Mag = mag;

            MagPresets = MagPreset.Presets;
            // FindAll returns a new list, so AvailableMagPresets leaves out deprecated presets
            // while MagPresets still holds every entry of MagPreset.Presets.
            AvailableMagPresets = MagPreset.Presets.FindAll(sp => !sp.IsDeprecated);

            // LoadSeaQuestFrame looks up a loaded structure's frame in this list by Equals.
            SeaQuestFrames = FramePreset.SeaQuestPresets;

            MagArrayFrames = FramePreset.MagArrayPresets;

            
            // With this true, LoadFromMag copies Mag.Structure into the properties. Clearing it
            // turns both the Mag subscription and the reload at the end of Save into no-ops.
            KeepUpdatedWithMag = true;
            mag.PropertyChanged += Mag_PropertyChanged;
        }

        private IUnityContainer Container { get; set; }

        /// <summary>
        /// Setting the view also points its Model back at this instance, so no separate wiring is
        /// needed. A null value throws when view.Model is assigned.
        /// </summary>
        public ISensorSelectorView View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
                view.Model = this;
            }
        }

        public bool KeepUpdatedWithMag { get; set; }

        public List<MagPreset> MagPresets { get; set; }
        public List<MagPreset> AvailableMagPresets { get; set; }
        public List<Frame> SeaQuestFrames { get; set; }
        /// <summary>
        /// A plain property rather than a dependency property, so it raises no change notification
        /// of its own. Load copies it from each structure, and CreateStructureFromProperties writes
        /// it into the built one.
        /// </summary>
        public int ConnectionCount { get; set; }

        public IMag Mag { get; set; }

        #region DeviceDescription

        /// <summary>
        /// Load fills this from the structure's Description. The empty-string default holds until
        /// the first load or preset, and the change hook below is an empty virtual that subclasses
        /// may override.
        /// </summary>
        public static readonly DependencyProperty DeviceDescriptionProperty =
            DependencyProperty.Register(nameof(DeviceDescription), typeof(string), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          "",
          FrameworkPropertyMetadataOptions.None,
          OnDeviceDescriptionChanged));

        public string DeviceDescription { get => (string)GetValue(DeviceDescriptionProperty);
            set => SetValue(DeviceDescriptionProperty, value); }

        private static void OnDeviceDescriptionChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnDeviceDescriptionChanged(e);
        }

        protected virtual void OnDeviceDescriptionChanged(DependencyPropertyChangedEventArgs e)
        {
          
        }

        #endregion  

        #region DeviceName

        /// <summary>
        /// Load fills this from the structure's Name. Like the description, it has an empty-string
        /// default and an empty override hook.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register(nameof(DeviceName), typeof(string), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          "",
          FrameworkPropertyMetadataOptions.None,
          OnDeviceNameChanged));

        public string DeviceName { get => (string)GetValue(DeviceNameProperty);
            set => SetValue(DeviceNameProperty, value); }

        private static void OnDeviceNameChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnDeviceNameChanged(e);
        }

        protected virtual void OnDeviceNameChanged(DependencyPropertyChangedEventArgs e)
        {
         
        }

        #endregion       
       
        #region ImageSource
        /// <summary>
        /// Load fills this from the structure's ImageSource. A built structure takes the preset's
        /// GpsImageSource only when HasGps is true, so once a saved structure is loaded back, this
        /// follows the GPS choice.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(string), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          "",
          FrameworkPropertyMetadataOptions.None,
          OnImageSourceChanged));

        public string ImageSource { get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value); }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnImageSourceChanged(e);
        }

        protected virtual void OnImageSourceChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        


       /// <summary>
       /// Called from OnIsGradiometerChanged when IsGradiometer becomes true. It enables the three
       /// gradiometer positions, the altimeter and the pressure sensor, and clears GPS. Load sets
       /// IsGradiometer before it reads the sensor flags, so Load overwrites these defaults.
       /// </summary>
       public void InitGradiometerSensors()
        {
            HasStarboardSensor = true;
            HasPortSensor = true;
            HasAftSensor = true;
            HasAltimeter = true;
            HasPressureSensor = true;
            HasGps = false;
        }

        #region Saving

        /// <summary>
        /// Writes the current choices to the device in three steps: build a structure, give it to
        /// Mag and reset the layback, then reload from Mag.
        /// </summary>
        public void Save()
        {
            // Returning during a load stops property changes made by Load from writing a
            // half-copied state back to Mag. Returning while already saving makes any reentrant
            // call raised by the assignment below do nothing.
            if (IsUpdating) return;
            if (IsSaving) return;
            // With no preset there is nothing to build, so the device keeps its structure.
            if (SelectedMagPreset == null) return;
            // While this flag is set, LoadFromMag is skipped, so a Structure notification raised
            // by the assignment cannot reload before InitCurrentLayback runs. There is no
            // try/finally here, so an exception from either call leaves the flag set, and later
            // saves and loads then return early.
            IsSaving = true;

            Mag.Structure = CreateStructureFromProperties();
            Mag.InitCurrentLayback();

            IsSaving = false;

            // Reloads once, after the flag is cleared, so the properties show what Mag now holds.
            // If Mag returns the structure just assigned, a SeaSPY gradiometer's SelectedFrame
            // becomes a copy of the built frame, with its span offsets.
            LoadFromMag();
        }

        #region Touched flags

        /// <summary>
        /// The four touched flags start false and change only through their setters, TouchAll and
        /// UntouchAll. ApplyMagPreset clears all four after it fills the properties from a preset.
        /// </summary>
        public bool GpsOptionWasTouched
        {
            get { return (bool)GetValue(GpsOptionWasTouchedProperty); }
            set { SetValue(GpsOptionWasTouchedProperty, value); }
        }

        public static readonly DependencyProperty GpsOptionWasTouchedProperty =
            DependencyProperty.Register(nameof(GpsOptionWasTouched), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnGpsOptionWasTouchedChanged));

        /// <summary>
        /// Like the other static callbacks, this casts the owner and forwards to an instance
        /// virtual. Because WPF calls it only on a real change, setting the same value twice runs
        /// the hook once.
        /// </summary>
        private static void OnGpsOptionWasTouchedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldGpsOptionWasTouched = (bool)e.OldValue;
            var newGpsOptionWasTouched = control.GpsOptionWasTouched;
            control.OnGpsOptionWasTouchedChanged(oldGpsOptionWasTouched, newGpsOptionWasTouched);
        }

        protected virtual void OnGpsOptionWasTouchedChanged(bool oldGpsOptionWasTouched, bool newGpsOptionWasTouched)
        {
           
        }

        public bool SeaSpyGradiometerSpanWasTouched
        {
            get { return (bool)GetValue(SeaSpyGradiometerSpanWasTouchedProperty); }
            set { SetValue(SeaSpyGradiometerSpanWasTouchedProperty, value); }
        }

        public static readonly DependencyProperty SeaSpyGradiometerSpanWasTouchedProperty =
            DependencyProperty.Register(nameof(SeaSpyGradiometerSpanWasTouched), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnSeaSpyGradiometerSpanWasTouchedChanged));

        private static void OnSeaSpyGradiometerSpanWasTouchedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldSeaSpyGradiometerSpanWasTouched = (bool)e.OldValue;
            var newSeaSpyGradiometerSpanWasTouched = control.SeaSpyGradiometerSpanWasTouched;
            control.OnSeaSpyGradiometerSpanWasTouchedChanged(oldSeaSpyGradiometerSpanWasTouched, newSeaSpyGradiometerSpanWasTouched);
        }

        protected virtual void OnSeaSpyGradiometerSpanWasTouchedChanged(bool oldSeaSpyGradiometerSpanWasTouched, bool newSeaSpyGradiometerSpanWasTouched)
        {
          
        }



        public bool AltimeterWasTouched
        {
            get { return (bool)GetValue(AltimeterWasTouchedProperty); }
            set { SetValue(AltimeterWasTouchedProperty, value); }
        }

        public static readonly DependencyProperty AltimeterWasTouchedProperty =
            DependencyProperty.Register(nameof(AltimeterWasTouched), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnAltimeterWasTouchedChanged));

        private static void OnAltimeterWasTouchedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldAltimeterWasTouched = (bool)e.OldValue;
            var newAltimeterWasTouched = control.AltimeterWasTouched;
            control.OnAltimeterWasTouchedChanged(oldAltimeterWasTouched, newAltimeterWasTouched);
        }

        protected virtual void OnAltimeterWasTouchedChanged(bool oldAltimeterWasTouched, bool newAltimeterWasTouched)
        {
          
        }



        public bool WingSetWasTouched
        {
            get { return (bool)GetValue(WingSetWasTouchedProperty); }
            set { SetValue(WingSetWasTouchedProperty, value); }
        }

        public static readonly DependencyProperty WingSetWasTouchedProperty =
            DependencyProperty.Register(nameof(WingSetWasTouched), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnWingSetWasTouchedChanged));

        private static void OnWingSetWasTouchedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldWingSetWasTouched = (bool)e.OldValue;
            var newWingSetWasTouched = control.WingSetWasTouched;
            control.OnWingSetWasTouchedChanged(oldWingSetWasTouched, newWingSetWasTouched);
        }

        protected virtual void OnWingSetWasTouchedChanged(bool oldWingSetWasTouched, bool newWingSetWasTouched)
        {
          
        }


        /// <summary>
        /// Marks every option as edited. A flag that is already true raises no callback.
        /// </summary>
        public void TouchAll()
        {
            GpsOptionWasTouched = true;
            SeaSpyGradiometerSpanWasTouched = true;
            AltimeterWasTouched = true;
            WingSetWasTouched = true;
        }

        public void UntouchAll()
        {
            GpsOptionWasTouched = false;
            SeaSpyGradiometerSpanWasTouched = false;
            AltimeterWasTouched = false;
            WingSetWasTouched = false;
        }

        #endregion

        #endregion

        #region Sensor Selector

        /// <summary>
        /// LoadMagArrayFrame falls back to the first entry here when a pod array structure's frame
        /// has no slots.
        /// </summary>
        public List<Frame> MagArrayFrames { get; set; }

        #region SelectedFrame

        /// <summary>
        /// Has no change callback, so selecting a frame updates nothing else. Depending on the load
        /// path, it holds a DeepCopy result, the structure's own frame object, or a shared preset
        /// instance from SeaQuestFrames or FramePreset. Editing it in place therefore edits
        /// whichever object it holds.
        /// </summary>
        public static readonly DependencyProperty SelectedFrameProperty =
          DependencyProperty.Register(nameof(SelectedFrame), typeof(Frame), typeof(SensorSelectorPresentationModel),
          new PropertyMetadata(null));

        

        public Frame SelectedFrame
        {
            get => (Frame)GetValue(SelectedFrameProperty);
            set => SetValue(SelectedFrameProperty, value);
        }

        #endregion

        #region HasAuv

        /// <summary>
        /// Kept equal to Vehicle.IsAutonomous. OnVehicleChanged sets it on a vehicle change, and
        /// Load sets it directly, which also covers a load where Vehicle keeps its value and so
        /// fires no callback.
        /// </summary>
        public static readonly DependencyProperty HasAuvProperty =
       DependencyProperty.Register(nameof(HasAuv), typeof(bool), typeof(SensorSelectorPresentationModel),
       new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnHasAuvChanged));

        public bool HasAuv
        {
            get { return (bool)GetValue(HasAuvProperty); }
            set { SetValue(HasAuvProperty, value); }
        }

        private static void OnHasAuvChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldHasAuv = (bool)e.OldValue;
            var newHasAuv = control.HasAuv;
            control.OnHasAuvChanged(oldHasAuv, newHasAuv);
        }

        protected virtual void OnHasAuvChanged(bool oldHasAuv, bool newHasAuv)
        {
        
            
        }
        #endregion

        #region IsGradiometer

        /// <summary>
        /// Nullable, and the change hook treats null the same as false.
        /// </summary>
        public static readonly DependencyProperty IsGradiometerProperty =
      DependencyProperty.Register(nameof(IsGradiometer), typeof(bool?), typeof(SensorSelectorPresentationModel),
      new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnIsGradiometerChanged));

        public bool? IsGradiometer
        {
            get { return (bool?)GetValue(IsGradiometerProperty); }
            set { SetValue(IsGradiometerProperty, value); }
        }

        private static void OnIsGradiometerChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldIsGradiometer = (bool?)e.OldValue;
            var newIsGradiometer = control.IsGradiometer;
            control.OnIsGradiometerChanged(oldIsGradiometer, newIsGradiometer);
        }

        /// <summary>
        /// Keeps IsMagnetometer as the opposite of this flag: true gives false, while false and
        /// null both give true. Only a change to true resets the sensor flags through
        /// InitGradiometerSensors; turning the flag off leaves them as they were.
        /// </summary>
        protected virtual void OnIsGradiometerChanged(bool? oldIsGradiometer, bool? newIsGradiometer)
        {
           
            IsMagnetometer = newIsGradiometer != true;


            if (newIsGradiometer == true)
            {
                InitGradiometerSensors();
            }
        }
        #endregion

        #region IsMagnetometer 

        /// <summary>
        /// The default of true matches IsGradiometer's default of false, so the pair agrees before
        /// any callback has run.
        /// </summary>
        public static readonly DependencyProperty IsMagnetometerProperty =
      DependencyProperty.Register(nameof(IsMagnetometer), typeof(bool?), typeof(SensorSelectorPresentationModel),
      new FrameworkPropertyMetadata(
              true,
              FrameworkPropertyMetadataOptions.None,
              OnIsMagnetometerChanged));

        public bool? IsMagnetometer
        {
            get => (bool?)GetValue(IsMagnetometerProperty);
            set => SetValue(IsMagnetometerProperty, value);
        }

        private static void OnIsMagnetometerChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnIsMagnetometerChanged(e);
        }

        protected virtual void OnIsMagnetometerChanged(DependencyPropertyChangedEventArgs e)
        {
        
        }
        #endregion

        #region HasAftSensor

        /// <summary>
        /// The sensor presence flags default to true and have no callback. Load sets each one from
        /// whether the structure's sensor list uses the matching SSGrad slot.
        /// CreateStructureFromProperties does not read the aft, starboard, port or pressure flags.
        /// </summary>
        public static readonly DependencyProperty HasAftSensorProperty =
        DependencyProperty.Register(nameof(HasAftSensor), typeof(bool?), typeof(SensorSelectorPresentationModel),
        new FrameworkPropertyMetadata(true));

        public bool? HasAftSensor
        {
            get { return (bool?)GetValue(HasAftSensorProperty); }
            set { SetValue(HasAftSensorProperty, value); }  
        }

        #endregion

        #region HasStarboardSensor

        public static readonly DependencyProperty HasStarboardSensorProperty =
           DependencyProperty.Register(nameof(HasStarboardSensor), typeof(bool?), typeof(SensorSelectorPresentationModel),
           new FrameworkPropertyMetadata(true));

        public bool? HasStarboardSensor
        {
            get { return (bool?)GetValue(HasStarboardSensorProperty); }
            set { SetValue(HasStarboardSensorProperty, value);
            }
        }

        #endregion

        #region HasPortSensor       

        public static readonly DependencyProperty HasPortSensorProperty =
          DependencyProperty.Register(nameof(HasPortSensor), typeof(bool?), typeof(SensorSelectorPresentationModel),
          new FrameworkPropertyMetadata(true));

        public bool? HasPortSensor
        {
            get { return (bool?)GetValue(HasPortSensorProperty); }
            set { SetValue(HasPortSensorProperty, value);
            }
        }

        #endregion

        #region HasWingSpanOptions
        /// <summary>
        /// Copied from the structure by Load and written unchanged into the built structure.
        /// </summary>
        public static readonly DependencyProperty HasWingSpanOptionsProperty =
      DependencyProperty.Register(nameof(HasWingSpanOptions), typeof(bool), typeof(SensorSelectorPresentationModel),
      new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnHasWingSpanOptionsChanged));

        public bool HasWingSpanOptions
        {
            get { return (bool)GetValue(HasWingSpanOptionsProperty); }
            set { SetValue(HasWingSpanOptionsProperty, value);  }
        }

        private static void OnHasWingSpanOptionsChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldHasWingSpanOptions = (bool)e.OldValue;
            var newHasWingSpanOptions = control.HasWingSpanOptions;
            control.OnHasWingSpanOptionsChanged(oldHasWingSpanOptions, newHasWingSpanOptions);
        }

        protected virtual void OnHasWingSpanOptionsChanged(bool oldHasWingSpanOptions, bool newHasWingSpanOptions)
        {
        
        }

        #endregion
     

        #region IsSeaSPYGradiometer

        /// <summary>
        /// Registered with a string literal rather than nameof, so renaming the property also
        /// requires changing this string for the registration to keep matching.
        /// </summary>
        public static readonly DependencyProperty IsSeaSPYGradiometerProperty =
      DependencyProperty.Register("IsSeaSPYGradiometer", typeof(bool), typeof(SensorSelectorPresentationModel),
      new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnIsSeaSPYGradiometerChanged));

        public bool IsSeaSPYGradiometer
        {
            get { return (bool)GetValue(IsSeaSPYGradiometerProperty); }
            set { SetValue(IsSeaSPYGradiometerProperty, value); }
        }

        private static void OnIsSeaSPYGradiometerChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldIsSeaSPYGradiometer = (bool)e.OldValue;
            var newIsSeaSPYGradiometer = control.IsSeaSPYGradiometer;
            control.OnIsSeaSPYGradiometerChanged(oldIsSeaSPYGradiometer, newIsSeaSPYGradiometer);
        }

        protected virtual void OnIsSeaSPYGradiometerChanged(bool oldIsSeaSPYGradiometer, bool newIsSeaSPYGradiometer)
        {
          
        }
        #endregion


        #region  IsSeaSPY
        public static readonly DependencyProperty IsSeaSPYProperty =
            DependencyProperty.Register(nameof(IsSeaSPY), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          default(bool),
          FrameworkPropertyMetadataOptions.None,
          OnIsSeaSPYChanged));

        public bool IsSeaSPY
        {
            get => (bool)GetValue(IsSeaSPYProperty);
            set => SetValue(IsSeaSPYProperty, value);
        }

        private static void OnIsSeaSPYChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnIsSeaSPYChanged(e);
        }

        protected virtual void OnIsSeaSPYChanged(DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        #region IsMagPodArray
        /// <summary>
        /// True when the loaded structure's MagType is PodArray. For that type,
        /// CreateStructureFromProperties skips option removal and span offsets, and Load takes the
        /// frame from LoadMagArrayFrame.
        /// </summary>
        public static readonly DependencyProperty IsMagPodArrayProperty =
        DependencyProperty.Register(nameof(IsMagPodArray), typeof(bool), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnIsSeaQuestPodArrayChanged));

        public bool IsMagPodArray
        {
            get => (bool)GetValue(IsMagPodArrayProperty);
            set => SetValue(IsMagPodArrayProperty, value);
        }

        private static void OnIsSeaQuestPodArrayChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldIsSeaQuestPodArray = (bool)e.OldValue;
            var newIsSeaQuestPodArray = control.IsMagPodArray;
            control.OnIsSeaQuestPodArrayChanged(oldIsSeaQuestPodArray, newIsSeaQuestPodArray);
        }

        protected virtual void OnIsSeaQuestPodArrayChanged(bool oldIsSeaQuestPodArray, bool newIsSeaQuestPodArray)
        {
          
        }

        #endregion

        #region ShowAltimeterOption
        /// <summary>
        /// Set only by ApplyMagPreset, never by Load. Loading a device structure therefore leaves
        /// it at the last preset's value, or at the default of false.
        /// </summary>
        public static readonly DependencyProperty ShowAltimeterOptionProperty =
        DependencyProperty.Register(nameof(ShowAltimeterOption), typeof(bool?), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          default(bool),
          FrameworkPropertyMetadataOptions.None,
          OnShowAltimeterOptionChanged));

        public bool? ShowAltimeterOption
        {
            get => (bool?)GetValue(ShowAltimeterOptionProperty);
            set => SetValue(ShowAltimeterOptionProperty, value);
        }

        private static void OnShowAltimeterOptionChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnShowAltimeterOptionChanged(e);
        }

        protected virtual void OnShowAltimeterOptionChanged(DependencyPropertyChangedEventArgs e)
        {
         
        }
        #endregion

        #region IsGpsAllowed

        /// <summary>
        /// Like ShowAltimeterOption, this comes only from an applied preset, and Load leaves it
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty IsGpsAllowedProperty =
        DependencyProperty.Register(nameof(IsGpsAllowed), typeof(bool), typeof(SensorSelectorPresentationModel),
        new FrameworkPropertyMetadata(
          false,
          FrameworkPropertyMetadataOptions.None,
          OnIsGpsAllowedChanged));

        public bool IsGpsAllowed
        {
            get { return (bool)GetValue(IsGpsAllowedProperty); }
            set { SetValue(IsGpsAllowedProperty, value); }
        }

        private static void OnIsGpsAllowedChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldIsGpsAllowed = (bool)e.OldValue;
            var newIsGpsAllowed = control.IsGpsAllowed;
            control.OnIsGpsAllowedChanged(oldIsGpsAllowed, newIsGpsAllowed);
        }

        protected virtual void OnIsGpsAllowedChanged(bool oldIsGpsAllowed, bool newIsGpsAllowed)
        {
          
        }
        #endregion

        #region HasAltimeter

        /// <summary>
        /// Read as a three-way choice when a structure is built. Only false removes altimeter
        /// sensors; true and null keep them.
        /// </summary>
        public static readonly DependencyProperty HasAltimeterProperty =
        DependencyProperty.Register(nameof(HasAltimeter), typeof(bool?), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          true,
          FrameworkPropertyMetadataOptions.None,
          OnHasAltimeterChanged));

        public bool? HasAltimeter
        {
            get => (bool?)GetValue(HasAltimeterProperty);
            set => SetValue(HasAltimeterProperty, value);

           
        }

        private static void OnHasAltimeterChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnHasAltimeterChanged(e);
        }

        protected virtual void OnHasAltimeterChanged(DependencyPropertyChangedEventArgs e)
        {
            
        }
        #endregion

        #region HasPressureSensor
        public static readonly DependencyProperty HasPressureSensorProperty =
        DependencyProperty.Register(nameof(HasPressureSensor), typeof(bool?), typeof(SensorSelectorPresentationModel),
        new FrameworkPropertyMetadata(true));

        public bool? HasPressureSensor
        {
            get { return (bool?)GetValue(HasPressureSensorProperty); }
            set { SetValue(HasPressureSensorProperty, value); }
           
        }
        #endregion

        #region HasGps

        /// <summary>
        /// Registered by string literal. Only false removes GPS sensors, and only true picks
        /// GpsImageSource. A null value therefore keeps the GPS sensors but uses the plain image.
        /// </summary>
        public static readonly DependencyProperty HasGpsProperty =
        DependencyProperty.Register("HasGps", typeof(bool?), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
          default(bool),
          FrameworkPropertyMetadataOptions.None,
          OnHasGpsChanged));

        public bool? HasGps
        {
            get => (bool?)GetValue(HasGpsProperty);
            set => SetValue(HasGpsProperty, value);

           
        }

        private static void OnHasGpsChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnHasGpsChanged(e);
        }

        protected virtual void OnHasGpsChanged(DependencyPropertyChangedEventArgs e)
        {
           
              
        }
        #endregion

        #region HasErrors
        public static readonly DependencyProperty HasErrorsProperty =
      DependencyProperty.Register(nameof(HasErrors), typeof(bool), typeof(SensorSelectorPresentationModel),
      new FrameworkPropertyMetadata(
          default(bool), 
          OnHasErrorsChanged));

        public bool HasErrors
        {
            get => (bool)GetValue(HasErrorsProperty);
            set => SetValue(HasErrorsProperty, value);
        }

        private static void OnHasErrorsChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnHasErrorsChanged(e);
        }

        protected virtual void OnHasErrorsChanged(DependencyPropertyChangedEventArgs e)
        {
          
        }
        #endregion

        #region IsLongitudinalSpanUnknown
        /// <summary>
        /// Only Load sets this, to false, and only for SeaSPY gradiometer structures. Other loads
        /// leave the previous value in place.
        /// </summary>
        public static readonly DependencyProperty IsLongitudinalSpanUnknownProperty =
        DependencyProperty.Register(nameof(IsLongitudinalSpanUnknown), typeof(bool?), typeof(SensorSelectorPresentationModel),
        new FrameworkPropertyMetadata(
          default(bool),
          FrameworkPropertyMetadataOptions.None,
          OnIsLongitudinalSpanUnknownChanged));

        public bool? IsLongitudinalSpanUnknown
        {
            get => (bool?)GetValue(IsLongitudinalSpanUnknownProperty);
            set => SetValue(IsLongitudinalSpanUnknownProperty, value);
            
        }

        private static void OnIsLongitudinalSpanUnknownChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnIsLongitudinalSpanUnknownChanged(e);
        }

        protected virtual void OnIsLongitudinalSpanUnknownChanged(DependencyPropertyChangedEventArgs e)
        {
           
        }
        #endregion
        #region SeaSPYGradiometerSpan  ------------------------------------------

        /// <summary>
        /// The span that SetSSGradFrameOffsets spreads the sensors by. ApplyMagPreset sets it to
        /// 1.5 or 10, Load reads it back from the frame's width or length, and the default is 1.5.
        /// </summary>
        public static readonly DependencyProperty SeaSPYGradiometerSpanProperty =
          DependencyProperty.Register(nameof(SeaSPYGradiometerSpan), typeof(Double), typeof(SensorSelectorPresentationModel),
          new FrameworkPropertyMetadata(
           1.5,
          FrameworkPropertyMetadataOptions.None,
          OnSeaSPYGradiometerSpanChanged));

        public Double SeaSPYGradiometerSpan
        {
            get => (Double)GetValue(SeaSPYGradiometerSpanProperty);
            set => SetValue(SeaSPYGradiometerSpanProperty, value);
        }

        private static void OnSeaSPYGradiometerSpanChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnSeaSPYGradiometerSpanChanged(e);
        }

        protected virtual void OnSeaSPYGradiometerSpanChanged(DependencyPropertyChangedEventArgs e)
        {
          
        }
       

        #endregion
        #region SelectedMagPreset ------------------------------------------

        /// <summary>
        /// Both Save and CreateStructureFromProperties do nothing without a selected preset.
        /// </summary>
        public static readonly DependencyProperty SelectedMagPresetProperty =
                                    DependencyProperty.Register(nameof(SelectedMagPreset), typeof(MagPreset), typeof(SensorSelectorPresentationModel),
                                    new FrameworkPropertyMetadata(
                                      default(MagPreset),
                                      FrameworkPropertyMetadataOptions.None,
                                      OnSelectedMagPresetChanged));

        public MagPreset SelectedMagPreset
        {
            get => (MagPreset)GetValue(SelectedMagPresetProperty);
            set => SetValue(SelectedMagPresetProperty, value);
        }

        private static void OnSelectedMagPresetChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            ((SensorSelectorPresentationModel)d).OnSelectedMagPresetChanged(e);
        }

        /// <summary>
        /// Applies the newly picked preset unless the change arrives during a load. A change to
        /// null reaches ApplyMagPreset and is ignored there, so clearing the selection keeps the
        /// current values.
        /// </summary>
        protected virtual void OnSelectedMagPresetChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IsUpdating) return;

            ApplyMagPreset(e.NewValue as MagPreset);
        }


        #endregion
        #region Vehicle ------------------------------------------
        /// <summary>
        /// Defaults to Vehicle.Boat, and Load overwrites it from each structure.
        /// </summary>
        public static readonly DependencyProperty VehicleProperty =
            DependencyProperty.Register(nameof(Vehicle), typeof(Vehicle), typeof(SensorSelectorPresentationModel),
            new FrameworkPropertyMetadata(
              Vehicle.Boat,
              FrameworkPropertyMetadataOptions.None,
              OnVehicleChanged));

        public Vehicle Vehicle
        {
            get => (Vehicle)GetValue(VehicleProperty);
            set => SetValue(VehicleProperty, value);
        }

        private static void OnVehicleChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            var control = (SensorSelectorPresentationModel)d;
            var oldVehicle = (Vehicle)e.OldValue;
            var newVehicle = control.Vehicle;
            control.OnVehicleChanged(oldVehicle, newVehicle);
        }

        /// <summary>
        /// Runs on every effective Vehicle change, including the assignment in Load, and only
        /// refreshes HasAuv.
        /// </summary>
        protected virtual void OnVehicleChanged(Vehicle oldVehicle, Vehicle newVehicle)
        {
            HasAuv = newVehicle.IsAutonomous;
        }
        #endregion

        /// <summary>
        /// Reacts only to a Structure notification and ignores every other Mag property name.
        /// </summary>
        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Mag.Structure))
            {
                LoadFromMag();
            }
        }

        #endregion

        /// <summary>
        /// Builds the structure that Save assigns. Identity, protocols, nodes, sensors and layback
        /// come from the selected preset, while the frame, image choice, connection count and wing
        /// span flag come from this model. GPS and altimeter removal and the gradiometer offsets
        /// are then applied to a deep copy.
        /// </summary>
        public MagStructure CreateStructureFromProperties()
        {
            // With no preset there is nothing to build, so Save leaves Mag.Structure as it is.
            if (SelectedMagPreset == null)
                return null;

            // Fills a missing frame with a DeepCopy of the preset's frame, for example after
            // LoadSeaQuestFrame found no match for a type other than the two SeaQuest types. This
            // assigns SelectedFrame, so building a structure also changes the model.
            if (SelectedFrame == null)
                SelectedFrame = SelectedMagPreset.Frame.DeepCopy();

            var stru = new MagStructure
            {
                MagType = SelectedMagPreset.MagType,
                Name = SelectedMagPreset.Name,
                Description = SelectedMagPreset.Description,
                ImageSource = HasGps == true ? SelectedMagPreset.GpsImageSource :  SelectedMagPreset.ImageSource,
                Protocol = SelectedMagPreset.Protocol,
                TxcvrProtocol = SelectedMagPreset.TxcvrProtocol,
                IsGradiometer = SelectedMagPreset.IsGradiometer,
                Vehicle = SelectedMagPreset.Vehicle,
                Frame = SelectedFrame,
                NodeList = SelectedMagPreset.NodeList,
                SensorList = SelectedMagPreset.SensorList,
                ConnectionCount = this.ConnectionCount,
                HasWingSpanOptions = this.HasWingSpanOptions,
                DefaultLayback = SelectedMagPreset.DefaultLayback,
                LastMainAltimeterSlotId = SelectedMagPreset.LastMainAltimeterSlotId,
                LastMainDepthSensorSlotId = SelectedMagPreset.LastMainDepthSensorSlotId
            };

            // Frame, NodeList and SensorList sit in stru as direct references to SelectedFrame and
            // the preset's lists. Every edit below goes to this DeepCopy result instead, and stru
            // is then dropped.
            MagStructure optioned = stru.DeepCopy();

            // Pod arrays keep every sensor and their frame exactly as selected. The GPS and
            // altimeter choices and the span apply only to other types.
            if (optioned.MagType != MagType.PodArray)
            {
                RemoveUnusedOptions(optioned);

                // Tests the copy's own IsSeaSPYGradiometer, so the offsets follow the preset's
                // type rather than the dependency property of the same name.
                if (optioned.IsSeaSPYGradiometer)
                {
                    SetSSGradFrameOffsets(optioned.Frame, SeaSPYGradiometerSpan);
                }
            }

            return optioned;
        }

        /// <summary>
        /// Removes each unwanted sensor from its node's Sensors collection, not from SensorList,
        /// and calls RebuildSensorListFromOnlineNodes once after both removals. For example, HasGps
        /// false with HasAltimeter null removes the GPS sensors and keeps the altimeters.
        /// </summary>
        private void RemoveUnusedOptions(MagStructure stru)
        {
            if (HasGps == false)
                foreach (var sensor in stru.SensorList.Where(s => s.Type == SensorType.GPS))
                    sensor.Node.Sensors.Remove(sensor);

            if (HasAltimeter == false)
                foreach (var sensor in stru.SensorList.Where(s => s.Type == SensorType.Altimeter))
                    sensor.Node.Sensors.Remove(sensor);

            stru.RebuildSensorListFromOnlineNodes();
        }

        /// <summary>
        /// Builds a new list and leaves the input unchanged, and with no preset it returns an empty
        /// list. Because &amp;&amp; binds tighter than ||, a sensor is dropped only when it is GPS
        /// with HasGps false or an altimeter with HasAltimeter false. For example, HasGps false
        /// with HasAltimeter true keeps the altimeters and every non-GPS sensor.
        /// </summary>
        private SensorList FilterOutOptionalSensors(SensorList sensors)
        {
            SensorList rc = new SensorList();

            if (SelectedMagPreset != null)
            {
                rc.AddRange(sensors.Where(s => !(HasGps == false && s.Type == SensorType.GPS || HasAltimeter == false && s.Type == SensorType.Altimeter)));
            }

            return rc;
        }

        /// <summary>
        /// Places the sensors around the main slot at the origin: port and starboard half a span
        /// either side on x, and aft a full span along y. With span 1.5, port is (-0.75,0,0),
        /// starboard (0.75,0,0) and aft (0,1.5,0); with 10, the three are -5, 5 and 10.
        /// </summary>
        public void SetSSGradFrameOffsets(Frame frame, double ssGradSpan)
        {
            // A null frame is skipped without changing anything.
            if (frame == null)
                return;

            var centerOffset = new Offset3D(0.0, 0.0, 0.0);
            var portOffset = new Offset3D(-ssGradSpan / 2, 0.0, 0.0);
            var starboardOffset = new Offset3D(ssGradSpan / 2, 0.0, 0.0);
            var aftOffset = new Offset3D(0, ssGradSpan, 0);

            frame.SetSlotOffset(SSGrad.PortSlot, portOffset);
            frame.SetSlotOffset(SSGrad.StarboardSlot, starboardOffset);
            frame.SetSlotOffset(SSGrad.MainSlot, centerOffset);
            frame.SetSlotOffset(SSGrad.AftSlot, aftOffset);
        }




        /// <summary>
        /// Refreshes the properties from the device. It does nothing when KeepUpdatedWithMag is
        /// false or while Save runs, which covers any Structure notification raised by Save's own
        /// assignment.
        /// </summary>
        public void LoadFromMag()
        {
            if (KeepUpdatedWithMag && !IsSaving)
                UpdateThis(Mag.Structure);
        }

        #region  Loading

        /// <summary>
        /// Brackets Load with IsUpdating so callbacks fired by the copy neither apply a preset nor
        /// start a save. There is no try/finally, so an exception in Load leaves IsUpdating set,
        /// and those guards then stay closed.
        /// </summary>
        private void UpdateThis(MagStructure magStructure)
        {
            IsUpdating = true;

            Load(magStructure);

            IsUpdating = false;
        }

        /// <summary>
        /// Passes the preset to the same Load used for device structures, then sets the values only
        /// a preset carries. The span is set after Load, so it replaces the span Load measured from
        /// the preset's frame: 1.5 for a horizontal gradiometer, 10 for any other preset.
        /// </summary>
        private void ApplyMagPreset(MagPreset preset)
        {
            if (preset == null)
                return;

            Load(preset);
            SeaSPYGradiometerSpan = preset.IsHorizontalGradiometer ? 1.5 : 10;
            IsGpsAllowed = preset.IsGpsAllowed;
            ShowAltimeterOption = preset.ShowAltimeterOption;

            // Cleared last, so no option counts as edited right after a preset change.
            UntouchAll();
        }
        /// <summary>
        /// Copies a structure into the properties. IsGradiometer is set first because its hook may
        /// reset the sensor flags through InitGradiometerSensors, and the lines after it then
        /// overwrite those flags with values read from the structure.
        /// </summary>
        private void Load(MagStructure stru)
        {
            IsGradiometer = stru.IsGradiometer;
            IsSeaSPY = stru.IsSeaSPY;
            IsSeaSPYGradiometer = stru.IsSeaSPYGradiometer;
            IsMagPodArray = stru.MagType == MagType.PodArray;
            HasWingSpanOptions = stru.HasWingSpanOptions;

            // Presence is judged by the SSGrad slot ids in the sensor list, whatever the
            // structure's type.
            HasStarboardSensor = stru.SensorList.Any(s => s.SlotId == SSGrad.StarboardSlot);
            HasPortSensor = stru.SensorList.Any(s => s.SlotId == SSGrad.PortSlot);
            HasAftSensor = stru.SensorList.Any(s => s.SlotId == SSGrad.AftSlot);
            HasAltimeter = stru.Has(SensorType.Altimeter);
            HasPressureSensor = stru.SensorList.Contains(SensorType.Pressure);
            HasGps = stru.Has(SensorType.GPS);
            HasAuv = stru.Vehicle.IsAutonomous;
            Vehicle = stru.Vehicle;
            ImageSource = stru.ImageSource;

            DeviceDescription = stru.Description;
            DeviceName = stru.Name;

            // Picks the frame branch by type: SeaSPY gradiometer first, then pod array, then every
            // other type through the SeaQuest frame lookup.
            if (stru.IsSeaSPYGradiometer)
            {
                // A frame holding both starboard and port slots gives its Width as the span, and
                // any other frame gives its Length. For example, a frame with only main and aft
                // slots yields its Length.
                SeaSPYGradiometerSpan = stru.Frame.HasAll(new int[] { SSGrad.StarboardSlot, SSGrad.PortSlot }) ? stru.Frame.Width : stru.Frame.Length;
                IsLongitudinalSpanUnknown = false;
                // SelectedFrame takes a DeepCopy result, so the next build puts that object, not
                // stru.Frame, into the new structure.
                SelectedFrame = stru.Frame.DeepCopy();
            }
            else if (stru.MagType == MagType.PodArray)
            {
                LoadMagArrayFrame(stru);
            }
            else // sub, uuv, sea quest, etc
            {
                LoadSeaQuestFrame(stru);
            }

                // Copied for every branch, including pod arrays.
                ConnectionCount = stru.ConnectionCount;
        }


        /// <summary>
        /// Uses the structure's own frame object when it has any slots. Otherwise it uses the first
        /// pod array preset, or null when MagArrayFrames is empty. The type check repeats the
        /// caller's branch condition.
        /// </summary>
        private void LoadMagArrayFrame(MagStructure stru)
        {
            if (stru.MagType != MagType.PodArray)
                return;

            SelectedFrame = stru.Frame.Slots.Any() ? stru.Frame : MagArrayFrames.FirstOrDefault();
        }

        /// <summary>
        /// Selects the matching shared preset instance itself, not a copy. For a type other than
        /// SeaQuest or SeaQuest2, a failed match leaves SelectedFrame null, and
        /// CreateStructureFromProperties later fills it from the preset's frame.
        /// </summary>
        private void LoadSeaQuestFrame(MagStructure stru)
        {
            // Special case for SeaQuest.  Since the SeaSPY Sys 2 is now connecting to all of its
            // sensors, the frame is no longer the same.  This checks for that discrepency and
            // fixes the frame to show the correct one.
            SelectedFrame = SeaQuestFrames.FirstOrDefault(f => f.Equals(stru.Frame));

            if (SelectedFrame == null)
            {
                // The fallback follows the structure being loaded, which is the picked preset
                // when a preset is applied.
                if (stru.MagType == MagType.SeaQuest)  SelectedFrame = FramePreset.SeaQuestStandard;
                else if (stru.MagType == MagType.SeaQuest2) SelectedFrame = FramePreset.SeaQuest2;        
            }
        }
        #endregion
    }
}
