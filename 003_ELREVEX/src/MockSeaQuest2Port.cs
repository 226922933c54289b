/*
 * Simulates a SeaQuest-style unit whose readings carry a checksum and, when GPS is switched on, a
 * second @ line with a position fix. RespondToCommand handles its own RF, GPS, status and
 * zero-pressure commands, passes the rest to the inherited handler, and appends EOL to whatever
 * comes back. The zero-pressure confirmation starts an 11-second DispatcherTimer that later
 * appends Done to ReceivedDataQueue. GetReading builds the V, P, S and R sensor groups, the
 * altimeter and depth fields and the p, r and h values, then ends the line with CalcChecksum.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom
{
    public class MockSeaQuest2Port : MockSeaQuestFilePort
    {
        public MockSeaQuest2Port(IUnityContainer container, IEventAggregator eventAggregator):
            base(container, eventAggregator)
        {
            // The interval is the wait between the Please Wait reply and the Done line.
            DelayedResponseTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(11)
            };
            DelayedResponseTimer.Tick += DelayedResponseTimer_Tick;
        }

        private System.Windows.Threading.DispatcherTimer DelayedResponseTimer;

        /// <summary>
        /// Stops itself after queuing Done, so each Start produces a single Done.
        /// </summary>
        private void DelayedResponseTimer_Tick(object sender, EventArgs e)
        {
            ReceivedDataQueue += "Done\r\n";
            DelayedResponseTimer.Stop();
        }

        public bool IsGpsOn { get; set; }

        protected override string RespondToCommand(string command)
        {
            string result = "";

            switch (command)
            {
                // Only a pending zero-pressure prompt is answered here, and that reply returns
                // directly without the extra EOL; any other y goes to the inherited handler.
                case "y":
                    if (expectingZeroPressureConfirmation)
                    {
                        result = "Zero Level:1mV\r\nPlease Wait\r\n";
                        expectingZeroPressureConfirmation = false;

                        DelayedResponseTimer.Start();

                        return result;
                    }

                    result = base.RespondToCommand(command);
                    break;

                // Unlike the inherited toggle, r always switches RF off and R always switches it
                // on.
                case "r":
                    IsRfOn = false;
                    result = "RF OFF";
                    break;

                case "R":
                    IsRfOn = true;
                    result = "RF ON";
                    break;

                // o and O only set IsGpsOn, which decides whether GetReading adds the @ line; the
                // reply is just EOL.
                case "o":
                    IsGpsOn = false;
                    break;
                case "O":
                    IsGpsOn = true;
                    break;

                case "D":
                {
                    // Random.Next(3) == 1 holds one time in three, so about a third of status
                    // replies report NoPos.
                    string gpsStatus = (Random.Next(3) == 1) ? "NoPos" : "Lock(10ms)";

                    string current = (Random.Next(10) + 30).ToString("000");
                    result = $"Output 31.8V, {current}mA, 01.9W {gpsStatus}{EOL}S:006 B:+31.8V T:+028.9C D:+000.8m L0";
                }
                    break;

                default:
                    result = base.RespondToCommand(command);
                    break;
            }

            return result + EOL;
        }

        /// <summary>
        /// Builds the @ fix line: the time in the reading format, the survey file position shifted
        /// by 0.0001 degrees on both axes, fixed sp and tr values, and a satellite count of 3 to
        /// 12. The two-section formats force an explicit + or - sign.
        /// </summary>
        protected string AddGPSFixInfo(string s)

        {
            var y = double.Parse(SurveyFileSource.Latitude, Utils.AppSettingsCulture) + 0.0001;
            var x = double.Parse(SurveyFileSource.Longitude, Utils.AppSettingsCulture) + 0.0001;

            s += "@";
            s += TimeToReadingTimeString(DateTime.UtcNow + TimeOffset);
            s += String.Format(Utils.AppSettingsCulture, " la{0:+00.0000000;-00.0000000}", y);
            s += String.Format(Utils.AppSettingsCulture, " lo{0:+000.0000000;-000.0000000}", x);
            s += " sp001.17 tr243.60";

            //Num sats
            var satCount = Random.Next(10) + 3;
            Random.Next(3);
            s += $" sa{satCount:000}";

            return s;
        }

        /// <summary>
        /// Strength and measurement time drift by -5 to 4 between groups and are printed through
        /// Math.Abs, so a negative value never shows a minus sign.
        /// </summary>
        protected override string GetReading()
        {
            var result = "";
            result = result + "*" + TimeToReadingTimeString(DateTime.UtcNow + TimeOffset);

            double field = GetField();
            int strength = GetSignalStrength();
            int measurementTime = int.Parse(SurveyFileSource.MeasurementTime) + (Random.Next(10) - 5);
            string gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " V[{0:000000.000} {1:000} {2:0000} {3}]",
                GetVerticalField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            field += (Random.NextDouble() - 0.5);
            strength += Random.Next(10) - 5;
            measurementTime += (Random.Next(10) - 5);
            gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " P[{0:000000.000} {1:000} {2:0000} {3}]", GetPortField(),
                Math.Abs(strength), Math.Abs(measurementTime), gradient);

            field += (Random.NextDouble() - 0.5);
            strength += Random.Next(10) - 5;
            measurementTime += (Random.Next(10) - 5);
            gradient = GetGradientCondition();
            result += String.Format(Utils.AppSettingsCulture, " S[{0:000000.000} {1:000} {2:0000} {3}]", GetStarboardField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            lastMagField = field;

            strength += Random.Next(10) - 5;
            measurementTime += (Random.Next(10) - 5);
            gradient = GetGradientCondition();

            result += String.Format(Utils.AppSettingsCulture, " R[{0:000000.000} {1:000} {2:0000} {3}]", GetAftField(), Math.Abs(strength), Math.Abs(measurementTime), gradient);

            int altimeterStrength = GetSignalStrength();
            result += String.Format(Utils.AppSettingsCulture, " A[{0:000.00} {1:000} 00.5 30]", GetAltitude(), altimeterStrength);

            result += String.Format(Utils.AppSettingsCulture, " D{0:+0000.0;-0000.0}", GetDepth());

            result += String.Format(Utils.AppSettingsCulture, " p{0:+00.0;-00.0}", (Random.NextDouble() - 0.5) * 5.0);
            result += String.Format(Utils.AppSettingsCulture, " r{0:+00.0;-00.0}", (Random.NextDouble() - 0.5) * 5.0);

            result += String.Format(Utils.AppSettingsCulture, " h{0:000.0}", Random.NextDouble() * 2.0);

            // The checksum covers everything after the leading * to the end of the line, since no
            // other * is present yet, and is written after a second *.
            result = result + "*" + CalcChecksum(result, 1);



            result += EOL;

            // With GPS on, the fix goes on its own line after the checksummed reading.
            if (IsGpsOn)
            {
                result += AddGPSFixInfo("");
                result += EOL;
            }

            return result;
        }


        /// <summary>
        /// XORs the characters from startIndex up to, but not including, the next * and prints the
        /// result in hex. For *AB the value is 'A' (0x41) XOR 'B' (0x42), giving 03. Null input, or
        /// input shorter than three characters, gives XX.
        /// </summary>
        public static string CalcChecksum(string str, int startIndex = 1)
        {
            if (str == null || str.Length < 3)
                return "XX";

            ushort result = str[startIndex];

            for (int i = startIndex + 1; i < str.Length; ++i)
            {
                if (str[i] == '*')
                    break;

                result ^= str[i];
            }
            return result.ToString("X2");
        }
    }
}
