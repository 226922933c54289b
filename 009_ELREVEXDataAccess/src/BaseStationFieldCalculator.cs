using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess
{
    /// <summary>
    /// Holds a cursor over base station readings, so successive calls are
    /// cheapest when survey reading times arrive in ascending order.
    /// </summary>
    public class BaseStationFieldCalculator
    {

        // constructor fills readings
        public BaseStationFieldCalculator()
        {
            Readings = BaseStationReadingStorage.Read(false);
            Reset();
        }

        /// <summary>
        /// Calculate basemagfield at the specified time. nan if not availble
        /// </summary>
        public double CalcBaseMagField(DateTime magReadingTime)
        {
            // With no readings this returns the last stored field, which Reset leaves as NaN.
            if (IsInitialized())
            {
                // if earlier or equal to first reading
                if (magReadingTime <= Readings.First().ReadingTime)
                {
                    BaseStationField = Readings.First().MagneticField;
                    return BaseStationField;
                }

                // if later or equal to last reading
                if (magReadingTime >= Readings.Last().ReadingTime)
                {
                    BaseStationField = Readings.Last().MagneticField;
                    return BaseStationField;
                }

                // goto next
                if (magReadingTime > NextReading.ReadingTime)
                {
                    // Advances the cursor to the pair bracketing the reading time.
                    Goto(magReadingTime);
                }
                else if (magReadingTime < PrevReading.ReadingTime)
                {
                    // An earlier time restarts the search from the first reading.
                    NextIndex = 0;
                    Goto(magReadingTime);
                }

                // For example, readings at 10:00 = 50000 and 10:10 = 50020 give 50010 at 10:05,
                // as Interpolate is linear.
                BaseStationField = magReadingTime.Interpolate(
                    PrevReading.ReadingTime,
                    NextReading.ReadingTime,
                    PrevReading.MagneticField,
                    NextReading.MagneticField);
            }

            return BaseStationField;
        }

        public double BaseStationField = double.NaN;
        public bool HasData()
        {
            return Readings != null && Readings.Any();
        }


        // Set as at first reading of base station file
        // reset to initial magreadings in file. returns false when there is no data
        public bool Reset()
        {
            NextReading = null;
            PrevReading = null;
            BaseStationField = double.NaN;

            if (!HasData())
            {
                User.Tell("No base station data. No correction applicable.", MessageTypes.Error, false);
                return false;
            }

            NextIndex = 0;
            NextReading = Readings.First();
            PrevReading = NextReading;
            BaseStationField = NextReading.MagneticField;

            return true;
        }

        // find index of next reading
        private void Goto(DateTime magReadingTime)
        {
            // Search starts at NextIndex, so readings before it are not revisited.
            var nextIndex = Readings.FindIndex(NextIndex, br => br.ReadingTime > magReadingTime);
            // Index 0 would leave no previous reading, and -1 means no reading is later; in both
            // cases the cursor stays put.
            if (nextIndex >= 1)
            {
                NextIndex = nextIndex;
                NextReading = Readings[NextIndex];
                PrevReading = Readings[NextIndex - 1];
            }
        }

        public bool IsInitialized()
        {
            return HasData() && NextReading != null && PrevReading != null;
        }

        // points to bob reading just after current survey magreading time
        public MagReadingVO? NextReading = null!;
        public MagReadingVO? PrevReading = null!;

        protected List<MagReadingVO> Readings = null!;

        // index of next bob reading
        protected int NextIndex;
    }
}
