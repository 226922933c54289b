/*
 * Simulates a SeaQuest unit built on the file-driven mag port and moves the survey file's
 * positions to a configured start location. The constructor and OnAppSettingChanged both set
 * LatitudeOffset and LongitudeOffset to the GpsStartLocation setting minus the file's current
 * position, and AddGPSFixInfo adds them back when HasGps puts tx and ty on a reading.
 * RespondToCommand maps r to R and answers a pending zero-pressure prompt with a delayed Done,
 * passing everything else to the base. GetReading emits V, P, S and R groups whose strength and
 * measurement time never fall along the line.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using Unity;
using Prism.Events;
using ELREVEX.Infrastructure.Events;
using System.ComponentModel;

namespace ELREVEX.SerialCom
{
    public class MockSeaQuestFilePort : MockMagFilePort
    {
        /// <summary>
        /// Configured start position, kept so the offsets can be recomputed when the setting
        /// changes.
        /// </summary>
        protected GeoPoint ActualLocation;

        public MockSeaQuestFilePort(IUnityContainer container, IEventAggregator eventAggregator):
            base(container, eventAggregator)
        {
            //Start lastMagField at zero so that the graph y axis grows from zero.

            lastMagField = 0;

            var x = double.Parse(SurveyFileSource.Longitude, Utils.MagCulture);
            var y = double.Parse(SurveyFileSource.Latitude, Utils.MagCulture);


            // The subscription makes later changes to GpsStartLocation recompute the offsets
            // through OnAppSettingChanged.
            EventAggregator.GetEvent<AppSettingChangedEvent>().Subscribe(OnAppSettingChanged);

            ActualLocation = AppSettings.GpsStartLocation;

            // Example: a start latitude of 10.5 and a file latitude of 10.2 give an offset of 0.3,
            // so a later file latitude of 10.25 is reported as 10.55.
            LatitudeOffset = ActualLocation.Latitude - y;
            LongitudeOffset = ActualLocation.Longitude - x;

            // This timer is private to this class, so a derived port that declares its own timer
            // has a separate one.
            DelayedResponseTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(11)
            };
            DelayedResponseTimer.Tick += DelayedResponseTimer_Tick;
        }

        private System.Windows.Threading.DispatcherTimer DelayedResponseTimer;

        /// <summary>
        /// Stops after one tick, giving a single Done for each confirmation.
        /// </summary>
        private void DelayedResponseTimer_Tick(object sender, EventArgs e)
        {
            ReceivedDataQueue += "Done\r\n";
            DelayedResponseTimer.Stop();
        }

        protected override string RespondToCommand(string command)
        {
            // r is forwarded as R, so both letters get the same reply from the base.
            if (command == "r")
            {
                return base.RespondToCommand("R");
            }
            else if (command == "y" && expectingZeroPressureConfirmation)
            {
                // The reply carries its own CRLF; the Done line follows about 11 s later through
                // the timer.
                var result = "Zero level:203mV\r\nPlease Wait\r\n";
                expectingZeroPressureConfirmation = false;

                DelayedResponseTimer.Start();

                return result;
            }
            else
            {
                return base.RespondToCommand(command);
            }
        }

        public bool HasGps { get; set; }

        private void OnAppSettingChanged(PropertyChangedEventArgs args)
        {
            // Changes to any other setting are ignored.
            if (args.PropertyName == "GpsStartLocation")
            {
                ActualLocation = AppSettings.GpsStartLocation;

                var x = double.Parse(SurveyFileSource.Longitude, Utils.MagCulture);
                var y = double.Parse(SurveyFileSource.Latitude, Utils.MagCulture);

                LatitudeOffset = ActualLocation.Latitude - y;
                LongitudeOffset = ActualLocation.Longitude - x;
            }
        }

        private double LatitudeOffset { get; set; }
        private double LongitudeOffset { get; set; }

        protected override string GetReading()
        {
            string result = "*";
            result = result + TimeToReadingTimeString(DateTime.UtcNow + TimeOffset);

            double field = GetField();
            int strength = GetSignalStrength();
            // The absolute value is taken here, so later increments start from a non-negative
            // measurement time.
            int measurementTime = Math.Abs(int.Parse(SurveyFileSource.MeasurementTime) + (Random.Next(10) - 5));
            string gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " V[{0:000000.000} {1:000} {2:0000} {3}]", GetVerticalField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            field += (Random.NextDouble() - 0.5);
            // Math.Abs makes each step 0 to 5, so strength and measurement time only ever rise across
            // the V, P, S and R groups.
            strength += Math.Abs(Random.Next(10) - 5);
            measurementTime += Math.Abs(Random.Next(10) - 5);
            gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " P[{0:000000.000} {1:000} {2:0000} {3}]", GetPortField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            field += (Random.NextDouble() - 0.5);
            strength += Math.Abs(Random.Next(10) - 5);
            measurementTime += Math.Abs(Random.Next(10) - 5);
            gradient = GetGradientCondition();
            result += String.Format(Utils.AppSettingsCulture, " S[{0:000000.000} {1:000} {2:0000} {3}]", GetStarboardField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            lastMagField = field;

            strength += Math.Abs(Random.Next(10) - 5);
            measurementTime += Math.Abs(Random.Next(10) - 5);
            gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " R[{0:000000.000} {1:000} {2:0000} {3}]", GetAftField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            int altimeterStrength = GetSignalStrength();
            // In a custom numeric format, the m is a literal character, so 80.2 prints as 0080.2m.
            result += String.Format(Utils.AppSettingsCulture, " A[{0:0000.0m} {1:000}]", GetAltitude(), altimeterStrength);

            // The two format sections force a sign: 30.4 prints as +0030.4 and -2 as -0002.0.
            result += String.Format(Utils.AppSettingsCulture, " D{0:+0000.0;-0000.0}", GetDepth());

            result += String.Format(Utils.AppSettingsCulture, " p{0:+00.0;-00.0}", (Random.NextDouble() - 0.5) * 5.0);
            result += String.Format(Utils.AppSettingsCulture, " r{0:+00.0;-00.0}", (Random.NextDouble() - 0.5) * 5.0);

            result += String.Format(Utils.AppSettingsCulture, " h{0:000.0}", Random.NextDouble() * 2.0);

            // With HasGps set, the shifted position is appended to the same line before EOL.
            if (HasGps)
            {
                result = AddGPSFixInfo(result);
            }

            result += EOL;

            return result;
        }

        /// <summary>
        /// Adds the offsets to the file position, so the reported track starts at GpsStartLocation
        /// and then follows the file's movement.
        /// </summary>
        protected string AddGPSFixInfo(string s)
        {
            s += String.Format(Utils.AppSettingsCulture, " tx:{0:+000.0000000;-000.0000000}", (Double.Parse(SurveyFileSource.Longitude, Utils.AppSettingsCulture) + LongitudeOffset));

            s += String.Format(Utils.AppSettingsCulture, " ty:{0:+00.0000000;-00.0000000}", (Double.Parse(SurveyFileSource.Latitude, Utils.AppSettingsCulture) + LatitudeOffset));

            //Add gyro magnitude (0-3) to end to get real number of gpsSatellites
            int gpsSatellites = Random.Next(10) + 3;
            // Next(3) gives 0, 1 or 2, so the hundreds digit carries that value and the last two
            // digits carry the satellite count of 3 to 12; 200 + 7 prints as s207.
            int gyroMagnitude = Random.Next(3) * 100;
            s += String.Format(Utils.AppSettingsCulture, " s{0:000}", gyroMagnitude + gpsSatellites);
            return s;
        }

        /// <summary>
        /// One group in ten gets G; otherwise a space keeps the field one character wide.
        /// </summary>
        protected virtual string GetGradientCondition()
        {
            bool isGradient = (Random.Next(10) < 1);

            if (isGradient)
            {
                return "G";
            }
            else
            {
                return " ";
            }
        }

        /// <summary>
        /// Returns a value from 70 to 269.
        /// </summary>
        protected int GetSignalStrength()
        {
            return 70 + Random.Next(200);
        }
    }
}
