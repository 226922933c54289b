/*
 * Builds the list of import destinations: Mag Readings, Gps Readings and Guide Line options, where
 * Mag Readings also gains one class map per sensor found in a MagStructure. InitPropsFromStructure
 * rebuilds all three options. For each supported sensor it emits a runtime subclass of that
 * sensor's reading type, closes the matching generic class map over it and wraps the map for
 * display. SetExclusiveOption later narrows the list to a single option.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Views.Import.Collections;
using ELREVEX.Views.Import.ClassMaps;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Reflection.Emit;
using CsvHelper.Configuration;
using ELREVEX.Views.Import.Filters;
using ELREVEX.Views.Import.TypeConverters;
using System.Linq;

namespace ELREVEX.Views.Import.DestinationOptions
{
    public class DestinationOptionCollection : ObservableCollection<DestinationOptionVM>
    {
        //Holds a reference to nodes we want to update after init.
        public DestinationOptionVM MagReadingOption;
        public DestinationOptionVM GpsReadingOption;
        public DestinationOptionVM GuideLineOption;

        /// <summary>
        /// Starts with one MagReadingVO map holding a single property, the Unlocked flag shown as
        /// Locked and inverted on import; InitPropsFromStructure appends the sensor maps later.
        /// </summary>
        private DestinationOptionVM BuildMagReadingOption()
        {
            return new DestinationOptionVM
            {
                Name = "Mag Readings",
                ClassMapViewModelCollection = new ()
                {
                    new ClassMapViewModel
                    {
                        ClassMap = new CsvHelper.Configuration.DefaultClassMap<MagReadingVO>(),
                        PropViewModelCollection = new ()
                        {
                            new PropInfoVM ( typeof(MagSensorReadingVO).GetProperty ( "Unlocked" ) , "Locked" )
                            {
                                Converter = new InvertBoolConverter()
                                ,
                                Filter = new FilterVM("Mag Values", false),
                            }
                        }
                    }
                }
            };
        }

        private DestinationOptionVM BuildGpsReadingOption()
        {
            return new DestinationOptionVM
            {
                Name = "Gps Readings",
                ClassMapViewModelCollection = new ()
                {
                    new LatLonClassMapViewModel(),
                    new LatLonNmeaClassMapViewModel(),
                    new UtmClassMapViewModel()
                }
            };
        }

        private DestinationOptionVM BuildGuideLineOption()
        {
            return new DestinationOptionVM
            {
                Name = "Guide Line",
                ClassMapViewModelCollection = new ()
                {
                    new GuideLineClassMapViewModel (),
                    new GuideLine_NMEAClassMapViewModel(),
                }
            };
        }

        public void InitPropsFromStructure ( MagStructure structure )
        {
            // A null structure returns before Clear, leaving the list and the three option fields
            // as they were.
            if ( structure == null )
                return;
            
            this.Clear ();

            // Fresh options are built on each call, so sensor maps from an earlier structure are
            // not carried over.
            MagReadingOption = BuildMagReadingOption ();
            GpsReadingOption = BuildGpsReadingOption();
            GuideLineOption = BuildGuideLineOption();

            // A new run-only dynamic assembly is made on each call to hold the per-sensor types.
            var aName = new AssemblyName ( "DynamicTypes" );
            

            var tb = AssemblyBuilder
            .DefineDynamicAssembly ( aName , AssemblyBuilderAccess.Run )
            .DefineDynamicModule ( aName.Name );

            // The sensor list is cast to List<Sensor>; any other list type throws
            // InvalidCastException here.
            foreach ( var sensor in ( List<Sensor> ) structure.SensorList )
            {
                ClassMap map;

                Type dynamicType = null;
                Type mapType = null;

                // Pairs each supported sensor type with its reading type and an open generic class
                // map type.
                switch ( sensor.Type )
                {
                    case SensorType.Altimeter:
                        dynamicType = typeof ( AltimeterReadingVO );
                        mapType = typeof ( AltimeterSensorReadingClassMap<> );
                        break;
                    case SensorType.Pressure:
                        dynamicType = typeof ( DepthSensorReadingVO );
                        mapType = typeof ( DepthSensorReadingClassMap<> );
                        break;
                    case SensorType.Tilt:
                        dynamicType = typeof ( TiltSensorReadingVO );
                        mapType = typeof ( TiltSensorReadingClassMap<> );
                        break;

                    case SensorType.Mag:
                        dynamicType = typeof ( MagSensorReadingVO );
                        mapType = typeof ( MagSensorReadingMap<> );
                        break;
                    // Imu and fluxgate sensors get no column map and are skipped silently,
                    // unlike unknown types, which are reported.
                    case SensorType.Imu:
                        continue;
                    case SensorType.FluxGateMag:
                        continue;

                    default:
                        User.Tell ( $"Unknown sensor type found in import structure: : {sensor.Type}" );
                        continue;
                }

                if ( dynamicType == null || mapType == null )
                    User.Tell ( $"Unknown sensor type found in import structure: {sensor.Type}" );
                else
                {
                    // Example: a Tilt sensor with slot string "2" yields a public type Tilt_2
                    // deriving from TiltSensorReadingVO, so the map becomes
                    // TiltSensorReadingClassMap<Tilt_2> and each sensor gets its own closed map
                    // type.
                    var dynType = tb.DefineType ( $"{sensor.Type}_{sensor.SlotString}" , TypeAttributes.Public , dynamicType ).CreateType();

                    // The closed map type needs a public constructor taking the slot id, or
                    // CreateInstance throws.
                    map = ( ClassMap ) Activator.CreateInstance ( mapType.MakeGenericType ( dynType ) , sensor.SlotId );

                    if ( map != null )
                    {
                        var cm = new SensorClassMapViewModel ( map , sensor.SlotId );

                        foreach ( var p in cm.PropViewModelCollection )
                        {
                            // A non-empty slot string is appended to each property's display name,
                            // so a property named X becomes "X 2"; an empty one leaves names
                            // unchanged.
                            if ( sensor.SlotString.Length > 0 )
                                p.Name += $" {sensor.SlotString}";
                        }
                        // Maps with no properties are dropped; the rest join the Mag Readings
                        // option instead of becoming options of their own.
                        if ( cm.PropViewModelCollection.Any () )
                            MagReadingOption.ClassMapViewModelCollection.AddDistinct ( cm );
                    }
                }
            }
            // The options are added only after the loop, in the order Mag, Gps, Guide Line.
            base.Add ( MagReadingOption );
            base.Add ( GpsReadingOption );
            base.Add ( GuideLineOption );

        }
        /// <summary>
        /// Replaces the whole list with the given option and turns on its property display; the
        /// three option fields still hold their references.
        /// </summary>
        public void SetExclusiveOption ( DestinationOptionVM optionVm )
        {
            this.Clear ();
            base.Add ( optionVm );
            optionVm.ShowProperties = true;
        }
    }
}
