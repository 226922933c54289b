/*
 * Produces simulated gradiometer readings on top of MockSeaSPYGradiometerFilePort: a line starting
 * with '~' and the mock time, then a bottom and a top sensor block, then a '*' checksum.
 */
using System;

using ELREVEX.Infrastructure;

using Unity;
using Prism.Events;

namespace ELREVEX.SerialCom
{
    public class MockExplorerGrad : MockSeaSPYGradiometerFilePort
    {
        public MockExplorerGrad(IUnityContainer container, IEventAggregator  eventAggregator) : base(container, eventAggregator)
		{
		}

        protected override string GetReading()
        {
            DateTime nowLocal = DateTime.UtcNow + TimeOffset;


            //header ~031124,162307.7,048172.642,081,5593,+0006.2,0,048150.510,050,5644,-0016.8,0*5D
            //header ~031124,162309.1,                                     048172.050,0
            double bottomMag = GetField();
            double bottomSignalStrength = GetSignalStrength();
            int bottomMeasurementTime = int.Parse(SurveyFileSource.MeasurementTime);
            // Both gradients are zero, and the two-section format prints zero through its first
            // section as +0000.0.
            int bottomGradient = 0;
            int topGradient = 0;
            // The top value averages the previous reading's bottom field with the current one, so
            // 48000 followed by 48010 gives 48005, and lastMagField is then updated for the next
            // call.
            double topMag = (lastMagField + bottomMag) / 2.0;
            lastMagField = bottomMag;
            // The top signal differs from the bottom by -5 to 4, and the top measurement time by 0
            // to 9.
            double topSignalStrength = bottomSignalStrength + (Random.Next(10) - 5);
            int topMeasurementTime = bottomMeasurementTime + Random.Next(10);

            //Header, magField, signalStrength, gap, gradient, Checksum
            //~031124,162307.7, 048172.642, 081, 5593,+0006.2,0,048150.510,050,5644,-0016.8,0 * 5D
            string readingString = "~";
            readingString += TimeToReadingTimeString(nowLocal);


            //Bottom Mag:
            readingString += String.Format(Utils.AppSettingsCulture, ",{0:000000.000},{1:000},{2:0000},{3:+0000.0;-0000.0},0",
                bottomMag, bottomSignalStrength, bottomMeasurementTime, bottomGradient);

            //Top Mag:
            readingString += String.Format(Utils.AppSettingsCulture, ",{0:000000.000},{1:000},{2:0000},{3:+0000.0;-0000.0},0",
                topMag, topSignalStrength, topMeasurementTime, topGradient);

            // The checksum comes from MockSeaQuest2Port.CalcChecksum over the text built so far,
            // with 1 as its second argument, and is appended after '*' and before EOL.
            readingString += "*" + MockSeaQuest2Port.CalcChecksum(readingString, 1) + EOL;


            return readingString;
        }
    }
}
