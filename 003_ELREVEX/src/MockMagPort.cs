/*
 * Simulates a magnetometer transceiver on a serial link. A cycle timer produces text readings with
 * a timestamp, a random-walk field value, depth, altitude, leak and flag columns, and passes them
 * to OnDataReceived in one piece, in two pieces or one character at a time, depending on two
 * static switches. Incoming commands go through RespondToCommand, which changes the sampling
 * period, toggles RF, power, autotuning and long-deflect states, and returns canned status text. A
 * "T" command opens a time entry: HandleTimeSetting collects the numeric commands that follow
 * until twelve digits become a TimeOffset, which shifts every later timestamp. Per-instance fields
 * such as lastMagField, lastDepth and lastAltitude carry the random walks from one reading to the
 * next.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using Prism.Events;
using Unity;

namespace ELREVEX.SerialCom
{
    /// <summary>
    /// Subclasses reuse its time helpers, random walks and command switch through the protected
    /// members, and override GetReading and RespondToCommand.
    /// </summary>
    public class MockMagPort : MockSerialPort
    {
        /// <summary>
        /// Counts the readings made in GenerateMode; each one moves the synthetic timestamp 250 ms
        /// further past StartDate.
        /// </summary>
        protected int GeneratedReadings;

        public MockMagPort()
        {
            PortName = "Simulated Mag";
            SamplePeriod = 1000;
            AvgDelta = 20;
            // Mag.Simulator.TimeOffset is read in seconds with the app-settings culture, so 3.5
            // makes every timestamp run 3.5 s ahead of UTC; a missing key gives zero.
            TimeOffset = TimeSpan.FromSeconds(
                double.Parse(Utils.SafeGetAppSetting("Mag.Simulator.TimeOffset", "0.0"), Utils.AppSettingsCulture));
            ExpectingTimeSetting = false;
            HasBadJulianDayCalculator = false;

            // bool.Parse accepts only true or false in any letter case, so any other setting value
            // throws here.
            HasRandomTimeErrors = bool.Parse(Utils.SafeGetAppSetting("Mag.MockPort.HasRandomTimeErrors", "false"));
        }

        /// <summary>
        /// The base result is ignored; this mock always reports the port as open.
        /// </summary>
        public override bool OpenPort()
        {
            base.OpenPort();


            return true;
        }

        /// <summary>
        /// Static, so every mock instance shares this delivery style; when it is false,
        /// IsSimulatingComDelays chooses between a two-piece split and character-by-character
        /// delivery.
        /// </summary>
        public static bool IsSendingWholeReadingAtOnce { get; set; } = true;

        public static bool IsSimulatingComDelays { get; set; } = false;

        /// <summary>
        /// Static switch: when it is set, GetNextReading back-fills timestamps from StartDate
        /// instead of using the clock.
        /// </summary>
        public static bool GenerateMode = false;

        /// <summary>
        /// Set by the T command; while it is true, numeric commands count as digits of a time entry
        /// rather than as sample-rate commands.
        /// </summary>
        public bool ExpectingTimeSetting { get; set; }
        public string TimeSetting { get; set; }

        protected bool IsAutoTuning;
        private int pressurePromptCount;
        /// <summary>
        /// Number of extra readings added to the Cycling off reply, so output keeps arriving
        /// briefly after the stop command.
        /// </summary>
        private int ExtraReadingsToSendAfterStop = 2;
        /// <summary>
        /// Set by the p prompt and cleared by the next y, so a y after p confirms zeroing instead
        /// of turning autotuning off.
        /// </summary>
        protected bool expectingZeroPressureConfirmation;
        protected string ZeroPressureResponse = "Zero pressure is 122mV";
        protected bool HasBadJulianDayCalculator { get; set; }

        public TimeSpan TimeOffset { get; set; }

        /// <summary>
        /// Fixed when the mock is created, ten days before that moment; GenerateMode readings count
        /// forward from here.
        /// </summary>
        protected DateTime StartDate = DateTime.UtcNow - TimeSpan.FromDays(10);
        /// <summary>
        /// Previous field value; createRandomFieldStrength walks on from it.
        /// </summary>
        protected double lastMagField = 0;
        protected bool IsRfOn;
        protected bool hasAltitudeSensor = true;
        protected double lastAltitude = 80;
        protected double lastDepth = 30;
        /// <summary>
        /// Last complete reading line, which the G command returns unchanged.
        /// </summary>
        protected string lastReading = "";
        protected bool PowerState = true;

        public bool HasAltitudeSensor
        {
            get { return hasAltitudeSensor; }
            set { hasAltitudeSensor = value; }
        }

        protected LongDeflectSetting LongDeflectSetting { get; set; }

        /// <summary>
        /// Returns the day of year, 1 to 366; with HasBadJulianDayCalculator set, 1 January comes
        /// out as 0.
        /// </summary>
        protected int CalcJulianDay(DateTime date)
        {
            var julianDay = date.DayOfYear;

            if (HasBadJulianDayCalculator)
            {
                //recreate bug in Mag software for relative consistency
                julianDay -= 1;
            }

            return julianDay;
        }

        /// <summary>
        /// Adds five uniform draws of 0 to AvgDelta, so with AvgDelta 20 the step is 0 to 100 and
        /// clusters near 50; the sign is then flipped half the time. Math.Abs folds the walk back
        /// at zero: from 30 with a step of -50 the result is 20, not -20. The result is stored, so
        /// the next call continues from it.
        /// </summary>
        protected virtual double createRandomFieldStrength()
        {
            double delta = 0;

            for (int j = 0; j < 5; j++)
            {
                delta += Random.NextDouble()*AvgDelta;
            }

            if (Random.NextDouble() > 0.5) delta *= -1;

            var field = Math.Abs(lastMagField + delta);
            lastMagField = field;

            return field;
        }

        /// <summary>
        /// The step is uniform in -1 to 1. lastAltitude keeps the unadjusted walk, while the
        /// returned value is lifted to at least about 10 above the current depth and clamped to 0
        /// to 5000. With lastDepth 30 and a walk value of 35, the reply is about 40 but the walk
        /// stays at 35.
        /// </summary>
        protected virtual double createRandomAltitude()
        {
            double delta = (Random.NextDouble() - 0.5)*2;
            double reading = lastAltitude + delta;
            lastAltitude = reading;

            if ((reading - lastDepth) < 10)
            {
                reading = lastDepth + 10 + delta;
            }

            return Math.Max(Math.Min(5000, reading), 0);
        }

        /// <summary>
        /// The step is uniform in -0.5 to 0.5; the stored walk may drop below 1, but the returned
        /// depth never does.
        /// </summary>
        protected virtual double createRandomDepth()
        {
            double delta = (Random.NextDouble() - 0.5)*1;
            double reading = lastDepth + delta;
            lastDepth = reading;
            return Math.Max(1, reading);
        }

        /// <summary>
        /// The timer stays stopped while the reading is delivered and restarts afterwards, so slow
        /// delivery, such as the 65 ms sleep below, cannot overlap the next tick.
        /// </summary>
        protected override void cycleTimer_Tick(object sender, EventArgs e)
        {
            CycleTimer.Stop();
            string result = GetNextReading();

            if (IsSendingWholeReadingAtOnce)
            {
                OnDataReceived(result);
            }
            else
            {
                if (IsSimulatingComDelays)
                {
                    // Splitting after the tenth character delivers the reading as two serial reads
                    // 65 ms apart; Substring needs a reading at least 10 characters long.
                    int breakPos = 10;
                    var firstPart = result.Substring(0, breakPos);
                    var secondPart = result.Substring(breakPos, result.Length - breakPos);

                    OnDataReceived(firstPart);
                    Thread.Sleep(65);
                    OnDataReceived(secondPart);
                }
                else
                {
                    // Subtracting 2 treats EOL as two characters. Every other character goes out
                    // alone, and the line ending is sent whole afterwards, so a receiver never
                    // sees it split.
                    var len = result.EndsWith(EOL) ? result.Length - 2 : result.Length;

                    for (int i = 0; i < len; i++)
                    {
                        OnDataReceived(result[i].ToString());
                    }

                    if (result.EndsWith(EOL))
                        OnDataReceived(EOL);
                }
            }

            CycleTimer.Start();
        }

        /// <summary>
        /// Returns at once; the restart runs in a task continuation after the delay, so the
        /// command's reply goes out before sampling resumes.
        /// </summary>
        protected void DelayedCycleTimerStart(int msDelay = 1000)
        {
            Task.Delay(TimeSpan.FromMilliseconds(msDelay))
                .ContinueWith(t => { CycleTimer.Start(); });
        }

        /// <summary>
        /// Every time this mock reports is UTC shifted by TimeOffset, which SetMagTimeOffset sets
        /// from an entered time.
        /// </summary>
        protected DateTime GetCurrentMagTime()
        {
            return DateTime.UtcNow + TimeOffset;
        }

        protected enum TimeFormat
        {
            Mag,
            Transceiver
        };

        /// <summary>
        /// The Transceiver format is yyyy-MM-dd(DDD) HH:mm:ss.fff, the calendar date followed by the
        /// day of year. The Mag format is yy.DDD/HH:mm:ss.f, the same layout as the reading
        /// timestamps.
        /// </summary>
        protected string GetCurrentMagTime(TimeFormat format)
        {
            string result;
            var time = GetCurrentMagTime();
            var julianDay = CalcJulianDay(time);

            if (format == TimeFormat.Transceiver)
            {
                result = $"{time:yyyy-MM-dd}({julianDay:000}) {time:HH:mm:ss.fff}";
            }
            else
            {
                result = $"{time:yy}.{julianDay:000}/{time:HH:mm:ss.f}";
            }

            return result;
        }

        /// <summary>
        /// Stores the difference between the entered time and now rather than the time itself, so
        /// later GetCurrentMagTime calls return the entered time advancing in real time. Invalid
        /// months, days or hours make the DateTime constructor throw.
        /// </summary>
        protected virtual void SetMagTimeOffset(string timestring)
        {
            ///First need to parse string
            ///Format = yyMMddHHmmss
            var year = 2000 + int.Parse(timestring.Substring(0, 2));
            var month = int.Parse(timestring.Substring(2, 2));
            var day = int.Parse(timestring.Substring(4, 2));
            var hour = int.Parse(timestring.Substring(6, 2));
            var min = int.Parse(timestring.Substring(8, 2));
            var sec = int.Parse(timestring.Substring(10, 2));

            var magTime = new DateTime(year, month, day, hour, min, sec);

            // Subtract ignores DateTime.Kind, so the entered digits are taken as UTC.
            TimeOffset = magTime.Subtract(DateTime.UtcNow);
        }

        /// <summary>
        /// Also clears the partial digits, so the next T starts from an empty entry.
        /// </summary>
        protected void StopWaitingForTime()
        {
            ExpectingTimeSetting = false;
            TimeSetting = "";
        }

        /// <summary>
        /// Appends EOL to the reply unless the reply is empty or is a prompt that expects more
        /// input; prompts therefore stay on the same line as the typed answer.
        /// </summary>
        protected override string RespondToCommand(string command)
        {
            var result = "";
            bool expectingAnotherResponse = false;

            int number;

            // While a time entry is open, any numeric command, including 0 to 9, is a digit for
            // HandleTimeSetting and returns before the switch.
            if (ExpectingTimeSetting && int.TryParse(command, out number))
            {
                return HandleTimeSetting(command, number, EOL);
            }

            // Any command that is not numeric abandons a pending time entry and its partial
            // digits.
            StopWaitingForTime();

            switch (command)
            {
                // Stops sampling and RF, then the loop appends ExtraReadingsToSendAfterStop fresh
                // readings to the reply, each after an EOL.
                case "0":
                    CycleTimer.Stop();
                    result = "Cycling off";
                    IsRfOn = false;

                    //Possibly rather than modeling exactly how the transciver will respond when it get's a command
                    //to cease transmitting, we should just provide the latest readings after the trascievr has
                    //actually stopped and let that fall to the app to discard them. Slightly less realisitc,
                    //but much easier to implement.
                    for (int i = 0; i < ExtraReadingsToSendAfterStop; i++)
                    {
                        result += EOL + GetNextReading();
                    }

                    break;

                // Each rate command sets SamplePeriod in milliseconds and restarts the timer one
                // second later; for example, 1 gives 250 ms between readings.
                case "1":
                    result = "Sample at 4Hz";
                    SamplePeriod = 250;
                    DelayedCycleTimerStart();
                    break;

                case "2":
                    result = "Sample at 2Hz";
                    SamplePeriod = 500;
                    DelayedCycleTimerStart();
                    break;

                case "3":
                    result = "Sample at 1Hz";
                    SamplePeriod = 1000;
                    DelayedCycleTimerStart();

                    break;

                case "4":
                    result = "Sample at 0.3Hz";
                    SamplePeriod = 3000;
                    DelayedCycleTimerStart();
                    break;

                case "5":
                    result = "Sample at 0.2Hz";
                    SamplePeriod = 4000;
                    DelayedCycleTimerStart();
                    break;

                case "6":
                    result = "Sample at 0.1Hz";
                    SamplePeriod = 10000;
                    DelayedCycleTimerStart();
                    break;

                case "7":
                    result = "Sample at 5Hz";
                    SamplePeriod = 200;
                    DelayedCycleTimerStart();
                    break;

                case "8":
                    result = "Sample at 10Hz";
                    SamplePeriod = 100;
                    DelayedCycleTimerStart();
                    break;

                case "9":
                    result = "Sample at 20Hz";
                    SamplePeriod = 50;
                    DelayedCycleTimerStart();
                    break;

                // A single space returns the time in transceiver format.
                case " ":
                    result = GetCurrentMagTime(TimeFormat.Transceiver);
                    break;

                case "t": //Mag used lower case for what was actually the time.
                    result = "Time: " + GetCurrentMagTime(TimeFormat.Mag);
                    break;

                // Opens the time entry: HandleTimeSetting collects the numeric commands that
                // follow, and this prompt goes back without an added EOL.
                case "T":
                    result = GetTimePrompt();

                    ExpectingTimeSetting = true;
                    expectingAnotherResponse = true;
                    break;

                case "h":
                    result = "";
                    break;

                case "H":
                    result = "";
                    break;

                case "m":
                    result = "";
                    break;

                case "M":
                    result = "Output Overload!";
                    break;

                case "w":
                    result = "";
                    break;

                case "W":
                    result = "";
                    break;

                case "D":
                    // Random.Next(10) gives 0 to 9, so the reported current is 030 to 039 mA.
                    int current = Random.Next(10) + 30;
                    result = string.Format("Output 31.8V, {0}mA, 01.9W", current.ToString("000")) + "\r\n\r\n" +
                             "S:006 B:+31.8V T:+028.9C D:+000.8m L0";
                    break;

                case "F":
                    result = GetNextReading();
                    break;

                case "p":
                    string[] promptPool =
                    {
                        "Set zero pressure sensor now? (y/n)",
                        "Set zero pressure sensor now? (y/n):",
                        "Set zero pressure sensor? (y/n)",
                        "Set zero Pressure now? (y/n)",
                        "Zero pressure sensor? (y/n)",
                        "Zero Depth now? (y/n)",
                        "Zero Depth? (y/n)",
                        "Zero Depth sensor (y/n)?",
                        "Zero Depth sensor (y/n)",
                        "Zero depth now? (y/n):"
                    };

                    result = promptPool[pressurePromptCount++%promptPool.Length];
                    result = "Zero Depth Sensor (y/n):";
                    // Arms the y confirmation; the prompt is returned without an EOL.
                    expectingZeroPressureConfirmation = true;
                    expectingAnotherResponse = true;
                    break;

                case "P":
                    result = "";
                    break;

                // Both r and R toggle RF rather than setting it to a fixed state.
                case "r":
                    IsRfOn = !IsRfOn;
                    result = "RF " + (IsRfOn ? "on" : "off");
                    break;

                case "R":
                    IsRfOn = !IsRfOn;
                    result = "RF " + (IsRfOn ? "on" : "off");
                    break;

                case "S":
                    string tuning = IsAutoTuning ? "ON" : "OFF";
                    result = "Unit 55555 status:\r\nAutotuning is " + tuning + "\r\nTuning set to: 88uT\r\n";

                    break;

                case "O":
                    result = "Initiating Self-diagnostic\r\nAmp test: 1034 - FAILED";
                    break;

                case "x":
                    result = "Auto tuning enabled";
                    IsAutoTuning = true;
                    break;

                // y has two meanings: after p it confirms zeroing and clears the flag; otherwise
                // it turns autotuning off.
                case "y":
                    if (expectingZeroPressureConfirmation)
                    {
                        result = ZeroPressureResponse;
                        expectingZeroPressureConfirmation = false;
                    }
                    else
                    {
                        result = "Auto tuning disabled";
                        IsAutoTuning = false;
                    }

                    break;

                case ">":
                    result = "Tuning 008 (88uT)";
                    break;

                case "<":
                    result = "Tuning 007 (85uT)";
                    break;

                case "E":
                    result = "Sensor disconnected";
                    break;

                case "K":
                    string longDeflectCondition;
                    // Each "K" steps the setting through AutoOn, then Disabled, then ForcedOn,
                    // then back to AutoOn. Any other value counts as ForcedOn's predecessor and
                    // goes to AutoOn.
                    if (LongDeflectSetting == LongDeflectSetting.AutoOn)
                    {
                        LongDeflectSetting = LongDeflectSetting.Disabled;
                        longDeflectCondition = "disabled";
                    }
                    else if (LongDeflectSetting == LongDeflectSetting.Disabled)
                    {
                        LongDeflectSetting = LongDeflectSetting.ForcedOn;
                        longDeflectCondition = "forced on";
                    }
                    else
                    {
                        LongDeflectSetting = LongDeflectSetting.AutoOn;
                        longDeflectCondition = "auto-on";
                    }

                    result = "Long deflect " + longDeflectCondition;
                    break;

                case "L":
                    result = "Enter field (uT)";
                    expectingAnotherResponse = true;
                    break;

                case "G":
                    result = GetLastReading();
                    break;

                case "!":
                    result = "serial:88888";
                    break;

                case "%":
                    result = "EPROM Checksum: SIMUL8OR";
                    break;

                case "@":
                    result = "";
                    break;

                case "#":
                    result = "Unit 55555 switched back to text mode";
                    break;

                case "\u0006": //^F
                    result = "Current communication settings:\r\nxmit 1: 190100Hz\r\nxmit 0: 208570Hz\r\nrecv  : 147360Hz";
                    break;

                case "\x0F": //^O
                    PowerState = !PowerState;
                    result = "Power " + PowerState.ToString("O");
                    break;

                default:
                    result = "";
                    break;
            }

            // An empty result is treated like a prompt, so a silent command sends no bare EOL.
            if (string.IsNullOrEmpty(result))
            {
                expectingAnotherResponse = true;
            }

            return expectingAnotherResponse ? result : result + EOL;
        }

        /// <summary>
        /// Virtual so derived ports can send a different time prompt; the CRLF before and after
        /// puts it on its own line.
        /// </summary>
        protected virtual string GetTimePrompt()
        {
            return "\r\nEnter Time (yymmddhhmmss)\r\n";
        }

        private static string GetRandomizedResponse(string result)
        {
            var type = new Random().Next(6);

            switch (type)
            {
                case 1:
                    result = "Cycling off";
                    break;

                case 2:
                    result = "Cycling @#f";
                    break;

                case 3:
                    break;

                case 4:
                    result = "Stop Sampling";
                    break;

                default:
                    result = "";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Appends each numeric command to TimeSetting, and only when the total reaches exactly
        /// twelve characters is the offset applied and the entry closed. Each earlier digit is
        /// echoed back without EOL. Example: after eleven single-digit commands, the twelfth
        /// returns its digit plus the confirmation lines with the new times. A multi-digit command
        /// that pushes the length past twelve leaves the entry open.
        /// </summary>
        protected virtual string HandleTimeSetting(string command, int number, string lineBreak)
        {
            TimeSetting = TimeSetting + command;

            if (TimeSetting.Length == "yyMMddHHmmss".Length)
            {
                SetMagTimeOffset(TimeSetting);
                StopWaitingForTime();
                // Echoes the final digit, then reports the new time in both formats; lineBreak
                // lets callers choose the final terminator.
                return number + EOL
                       + "Time set - " + GetCurrentMagTime(TimeFormat.Transceiver) + EOL
                       + "Setting Towfish Time..." + EOL
                       + "Towfish time was set" + EOL
                       + "Time: " + GetCurrentMagTime(TimeFormat.Mag) + lineBreak;
            }
            else
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected virtual string GetLastReading()
        {
            return lastReading;
        }

        protected virtual string GetReading()
        {
            return lastReading;
        }

        /// <summary>
        /// Builds one line: * and timestamp, F: field with six integer and three decimal digits,
        /// fixed S:059, D: depth and A: altitude in metres, leak, fixed timing and Q: columns, four
        /// flag characters, then EOL. Depth is drawn before altitude because altitude is kept above
        /// the new depth.
        /// </summary>
        protected virtual string GetNextReading()
        {
            var random = new Random();
            var result = "";

            DateTime RightNow;
            if (GenerateMode)
            {
                // Reading n is stamped n × 250 ms after StartDate; the fifth reading (n = 4) is 1
                // s after it.
                RightNow = StartDate.AddMilliseconds(GeneratedReadings++ * 250);

                // Once back-filling has caught up with the clock, an empty string is returned and
                // lastReading is left unchanged.
                if (RightNow >= DateTime.UtcNow)
                {
                    return "";
                }
            }
            else
            {
                MockGPSPort.GenerateMode = false;
                RightNow = DateTime.UtcNow.Add(TimeOffset);
            }

            result = result + "*" + TimeToReadingTimeString(RightNow);
            result = result + " F:" + createRandomFieldStrength().ToString("000000.000", Utils.AppSettingsCulture);
            result = result + " S:059 D:+" + createRandomDepth().ToString("000.0", Utils.AppSettingsCulture) + "m ";
            result = result + "A:+" + createRandomAltitude().ToString("000.0", Utils.AppSettingsCulture) + "m ";
            result += RandomLeak();
            result += " 0212ms Q:39 ";
            result += RandomFlags();
            result += EOL;

            // Kept for the G command and for GetReading.
            lastReading = result;

            return result;
        }

        /// <summary>
        /// ApplyRandomTimeError runs first, so the day of year comes from the same adjusted time
        /// that is printed. Day 5 prints as yy.005/HH:mm:ss.f, with tenths of a second.
        /// </summary>
        protected string TimeToReadingTimeString(DateTime rightNow)
        {
            rightNow = ApplyRandomTimeError(rightNow);

            var julianDay = CalcJulianDay(rightNow);
            return String.Format(Utils.AppSettingsCulture, "{0:yy}.{1:000}/{0:HH:mm:ss.f}", rightNow, julianDay);
        }

        /// <summary>
        /// W, P, M and G are each set independently with a 10 % chance; an unset flag prints a
        /// space, so the column is always four characters wide. Seeding from the current
        /// millisecond means calls in the same millisecond draw the same flags.
        /// </summary>
        protected virtual string RandomFlags()
        {
            bool W = false, P = false, M = false, G = false;

            var rand = new Random(DateTime.UtcNow.Millisecond);

            if ((rand.Next(0, 100) < 10))
            {
                W = true;
            }

            if ((rand.Next(0, 100) < 10))
            {
                P = true;
            }

            if ((rand.Next(0, 100) < 10))
            {
                M = true;
            }

            if ((rand.Next(0, 100) < 10))
            {
                G = true;
            }

            return "" + (W ? "W" : " ") + (P ? "P" : " ") + (M ? "M" : " ") + (G ? "G" : " ");
        }

        /// <summary>
        /// Next(1, 50) returns 1 to 49, so a leak appears about once in 49 readings, at a level of
        /// 1 to 8 from Next(1, 9); otherwise the column reads L0.
        /// </summary>
        protected virtual string RandomLeak()
        {
            var rand = new Random(DateTime.UtcNow.Millisecond);

            if ((rand.Next(1, 50) == 1))
            {
                int leakAmount = rand.Next(1, 9);
                return "L" + leakAmount;
            }
            else
            {
                return "L0";
            }
        }
    }
}
