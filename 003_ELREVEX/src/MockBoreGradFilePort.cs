/*
 * Simulates a two-sensor magnetometer on the reading loop of MockSeaQuestFilePort by producing
 * text readings with a top (T) block and a bottom (B) block. Each reading starts with '*' and the
 * mock clock time. It then adds the two blocks, whose values come from the base field and signal
 * generators plus random noise, and ends with EOL.
 */
using System;
using System.IO.Ports;


using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using Unity;

using Prism.Events;


namespace ELREVEX.SerialCom
{
    internal class MockBoreGradFilePort : MockSeaQuestFilePort
    {

        public MockBoreGradFilePort(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            lastMagField = 0;
        }

        protected override String GetReading()
        {
            // TimeOffset shifts UTC to the clock that the simulated instrument was set to.
            DateTime nowDateTime = DateTime.UtcNow + TimeOffset;
            //BGR.Time: yymmdd HH:mm:ss.s
            //Time programmed into mag.
            String readingString = "*";
            readingString += TimeToReadingTimeString(nowDateTime);

            double bgrMagField = GetField();            
            double bgrSignalStrength = GetSignalStrength();
            // int.Parse throws if SurveyFileSource.MeasurementTime is not a whole number, and
            // Random.Next(10) - 5 adds a value from -5 to 4.
            int measurementTime = int.Parse(SurveyFileSource.MeasurementTime) + Random.Next(10) - 5;
            string bgrGradientCondition = GetGradientCondition();
            // NextDouble() - .5 adds noise in [-0.5, 0.5) to the field, and the bottom block below
            // adds more noise on top of the top block's values, so T and B differ by small random
            // amounts.
            bgrMagField += (Random.NextDouble() - .5);
            bgrSignalStrength += (Random.Next(10) - 5);
            measurementTime += (Random.Next(10) - 5);
            bgrGradientCondition = GetGradientCondition();

            //Record , bgrMagField , bgrSignalStrength , measurementTime , bgrGradientCondition 
            //'T[ 49000.000 321 0030 +00  0.75]
            
            readingString += String.Format(Utils.AppSettingsCulture,  " T[{0:000000.000} {1:000} {2:0000} {3}]",
                                        bgrMagField, bgrSignalStrength, measurementTime, bgrGradientCondition);

            // The format strings pad the values, so with Utils.AppSettingsCulture supplying the
            // decimal separator, a field of 49000.5 prints as 049000.500, a signal of 42 as 042
            // and a measurement time of 30 as 0030.
            bgrMagField += (Random.NextDouble() - .5);
            bgrSignalStrength += (Random.Next(10) - 5);
            measurementTime += (Random.Next(10) - 5);
            bgrGradientCondition = GetGradientCondition();
            //Bottom Mag:
            //'B[ 49000.391 321 0030 +00  0.75]
            readingString += String.Format(Utils.AppSettingsCulture,  " B[{0:000000.000} {1:000} {2:0000} {3}]",
                                        bgrMagField, bgrSignalStrength, measurementTime, bgrGradientCondition);


            readingString += EOL;
            return readingString;
        }
    }
}
