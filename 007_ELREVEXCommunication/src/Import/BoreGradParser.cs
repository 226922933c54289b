/*
 * Splits one fixed-width line into vertical and aft field readings; a line of the wrong length, or
 * one with any field that cannot be parsed, gives false.
 */
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing;

namespace ELREVEX.Communication.Import
{
    public class BoreGradParser
    {
        protected const int BoreGradLineLength = 92;

        /// <summary>
        /// reading is always a new object. On false it may be partly filled, and only parse
        /// failures are logged, not length mismatches.
        /// </summary>
        public static bool ParseNextLine(string line, out MagReadingVO reading)
        {
            reading = new MagReadingVO();
            try
            {
                if (line.Length != BoreGradLineLength)
                {
                    return false;
                }

                // The fields sit at fixed offsets: the time starts at 1 and is 17 characters long,
                // and the vertical and aft fields start at 21 and 46 and are 10 characters each.
                // Each measurement time comes before its condition letter.
                var stringTime = line.Substring(1, 17);
                var stringVfld = line.Substring(21, 10);
                var stringVsig = line.Substring(32, 3);
                var stringVcond = line.Substring(41, 1);
                var stringVt = line.Substring(36, 4);
                var stringAfld = line.Substring(46, 10);
                var stringAsig = line.Substring(57, 3);
                var stringAcond = line.Substring(66, 1);
                var stringAt = line.Substring(61, 4);

                reading.ReadingTime = Parser.ConvertMagDateStringToDateTime(stringTime, false);
                reading.VerticalField = Parser.DoubleParse(stringVfld);
                reading.AftField = Parser.DoubleParse(stringAfld);
                reading.VerticalSignalStrength = int.Parse(stringVsig);
                reading.AftSignalStrength = int.Parse(stringAsig);
                reading.VerticalMeasurementTime = int.Parse(stringVt);
                reading.AftMeasurementTime = int.Parse(stringAt);
                // Only an exact "G" sets the gradient condition; any other character clears it.
                reading.VerticalGradientCondition = stringVcond == "G";
                reading.AftGradientCondition = stringAcond == "G";

                return true;
            }
            catch
            {
                Logger.WriteLine($"BoreGrad Reading File Importer failed to parse line: \n     {line}", LogCategory.Debug);
                return false;
            }
        }

    }
}
