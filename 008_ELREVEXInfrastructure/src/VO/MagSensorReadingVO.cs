/*
 * Holds one magnetometer measurement: a field value that reads NaN until set, plus signal
 * strength, measurement time and a MagFlags status. Boolean properties expose the flag bits. Weak,
 * Poor, GradientCondition and Mistuned combine with other flags, while setting Unlocked,
 * HeatingUp, Scanning, Starting or Error replaces all flags. SetStatus parses a one-character
 * status code, and GetStatusString maps a single status back to a character.
 */
using System;

namespace ELREVEX.Infrastructure.VO
{
    public class MagSensorReadingVO : SensorReadingVO
    {
        private double? _field;
        public double Field
        {
            get => _field ?? double.NaN;
            set => _field = value;
        }

        public int SignalStrength { get; set; }
        public int MeasurementTimeSpan { get; set; }

        public MagFlags MagFlags { get; set; }

        /// <summary>
        /// Ok, like Locked, requires MagFlags to equal Ok exactly, so any extra bit such as Weak
        /// makes both false.
        /// </summary>
        public bool Ok => MagFlags == MagFlags.Ok;

        private void SetMagFlag(MagFlags flag, bool isSet)
        {
            MagFlags = isSet ? MagFlags | flag : MagFlags & ~flag;
        }

        /// <summary>
        /// Setting replaces every flag with this one, so Weak|Poor becomes just Unlocked; clearing
        /// removes only this bit and keeps the rest.
        /// </summary>
        private void SetExclusiveMagFlag(MagFlags flag, bool isSet)
        {
            MagFlags = isSet ? flag : MagFlags & ~flag;
        }

        public bool Weak
        {
            get => (MagFlags & MagFlags.Weak) > 0;
            set => SetMagFlag(MagFlags.Weak, value);
        }

        public bool Poor
        {
            get => (MagFlags & MagFlags.Poor) > 0;
            set => SetMagFlag(MagFlags.Poor, value);
        }

        public bool GradientCondition
        {
            get => (MagFlags & MagFlags.GradientCondition) > 0;
            set => SetMagFlag(MagFlags.GradientCondition, value);
        }

        public bool Mistuned
        {
            get => (MagFlags & MagFlags.Mistuned) > 0;
            set => SetMagFlag(MagFlags.Mistuned, value);
        }

        public bool Locked => MagFlags == MagFlags.Ok;

        public bool Unlocked
        {
            get => (MagFlags & MagFlags.Unlocked) > 0;
            set => SetExclusiveMagFlag(MagFlags.Unlocked, value);
        }

        public bool HeatingUp
        {
            get => (MagFlags & MagFlags.HeatingUp) > 0;
            set => SetExclusiveMagFlag(MagFlags.HeatingUp, value);
        }

        public bool Scanning
        {
            get => (MagFlags & MagFlags.Scanning) > 0;
            set => SetExclusiveMagFlag(MagFlags.Scanning, value);
        }

        public bool Starting
        {
            get => (MagFlags & MagFlags.Starting) > 0;
            set => SetExclusiveMagFlag(MagFlags.Starting, value);
        }

        public bool Error
        {
            get => (MagFlags & MagFlags.Error) > 0;
            set => SetExclusiveMagFlag(MagFlags.Error, value);
        }

        /// <summary>
        /// Shared, lazily created instance with Field 0.0, used as a fallback for reads; changing
        /// it would alter every later fallback.
        /// </summary>
        private static MagSensorReadingVO _zero;

        public static MagSensorReadingVO Zero
        {
            get { return _zero ?? (_zero = new MagSensorReadingVO{Field = 0.0}); }
        }

        /// <summary>
        /// Only the first character is used; a null or empty string leaves the flags unchanged.
        /// </summary>
        public void SetStatus(string flag)
        {
            if(String.IsNullOrEmpty(flag))
                return;
            SetStatus(flag[0]);
        }

        /// <summary>
        /// Every case assigns MagFlags outright, so Weak, Poor and the other combinable bits are
        /// cleared. Unrecognised characters count as Unlocked.
        /// </summary>
        public void SetStatus(char flag)
        {
            switch(flag)
            {
                case 'G':
                    MagFlags = MagFlags.Ok;
                    break;
                case 'E':
                    MagFlags = MagFlags.HeatingUp;
                    break;
                case 'F':
                    MagFlags = MagFlags.Scanning;
                    break;
                case 'A':
                case 'B':
                    MagFlags = MagFlags.Error;
                    break;
                case 'C':
                case 'D':
                    MagFlags = MagFlags.Starting;
                    break;
                case '-':
                    MagFlags = MagFlags.Unlocked;
                    break;
                default:
                    MagFlags = MagFlags.Unlocked;
                    break;
            }
        }

        /// <summary>
        /// Inverts SetStatus only for exact single values, so the round trip loses information: 'B'
        /// is stored as Error and comes back as "A", 'C' is stored as Starting and comes back as
        /// "D", and any combined value also returns "A".
        /// </summary>
        public string GetStatusString()
        {
            switch(MagFlags)
            {
                case MagFlags.Ok:
                    return "G";
                case MagFlags.HeatingUp:
                    return "E";
                case MagFlags.Scanning:
                    return "F";
                case MagFlags.Starting:
                    return "D";
                case MagFlags.Unlocked:
                    return "-";
                case MagFlags.Error:
                    return "A";
            }
            return "A";
        }

        #region Equality

        /// <summary>
        /// Rejects anything that is not a MagSensorReadingVO, then leaves the comparison to the
        /// base type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is MagSensorReadingVO))
                return false;
            return base.Equals(obj);
        }

        #endregion
    }
}
