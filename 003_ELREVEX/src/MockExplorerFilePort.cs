/*
 * Simulates a magnetometer's time-setting exchange on top of MockMagFilePort. Typed characters are
 * collected until they form an 11-character jjjyyHHmmss string, which then sets the mock clock.
 */
using System;
using System.Globalization;
using System.IO.Ports;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

using Unity;

using Prism.Events;


namespace ELREVEX.SerialCom
{
    public class MockExplorerFilePort : MockMagFilePort
    {
        public MockExplorerFilePort(IUnityContainer cont, IEventAggregator evagg)
            : base(cont, evagg)
        {
        }

        protected override String HandleTimeSetting(string command, int number, string lineBreak)
        {
            // TimeSetting grows across calls, and the clock is set only when its length is exactly
            // 11, which is all the pattern string is used for, so until then each input is just
            // echoed back.
            TimeSetting += command;
            if (TimeSetting.Length == "jjjyyHHmmss".Length)
            {
                SetExplorerTimeOffset(TimeSetting);
                StopWaitingForTime();
                // The echo is followed by "Time: " and the value of GetCurrentMagTime, after the
                // new offset has been set.
                return number.ToString() + EOL + "Time: " + GetCurrentMagTime(TimeFormat.Mag) + lineBreak;
            }
            else
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void SetExplorerTimeOffset(string timestring)
        {
            // The fields have fixed widths: a 3-digit day of the year, a 2-digit year, then hours,
            // minutes and seconds, and any non-digit makes int.Parse throw.
            int julianDay = int.Parse(timestring.Substring(0, 3));
            int twoDigitYear = int.Parse(timestring.Substring(3, 2));
            int hour = int.Parse(timestring.Substring(5, 2));
            int minute = int.Parse(timestring.Substring(7, 2));
            int second = int.Parse(timestring.Substring(9, 2));

            // Day 1 adds zero days and day 45 adds 44, two-digit years map to 2000 plus yy, and
            // days past the end of the year roll into the next year.
            DateTime newTime = new DateTime(twoDigitYear + 2000, 1, 1) + TimeSpan.FromDays(julianDay - 1) +
                                          TimeSpan.FromHours(hour) + TimeSpan.FromMinutes(minute) + TimeSpan.FromSeconds(second);

            // The offset is the entered time minus the current UTC, so later readings of UtcNow +
            // TimeOffset run on from the entered time.
            this.TimeOffset = newTime.Subtract(DateTime.UtcNow);
        }

        protected override string GetTimePrompt()
        {
            return "\r\nEnter Julian date and time (jjjyyHHMMSS)";
        }
    }
}
