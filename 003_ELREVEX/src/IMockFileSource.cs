/*
 * Declares a settable set of reading values, twenty as strings and ReadingTime as a DateTime, plus
 * SetSampleFilePath, Open and GetNext. Open and GetNext report their outcome as a bool rather than
 * returning data. The contract itself fixes no order between these calls.
 */
using System;

namespace ELREVEX
{
    namespace SerialCom
    {
        public interface IMockFileSource
        {
            string Depth { get; set; }
            string Field { get; set; }
            string Gradient { get; set; }
            string Latitude { get; set; }
            string Leak { get; set; }
            string Longitude { get; set; }
            string MeasurementTime { get; set; }
            string Mistuned { get; set; }
            string PoorReading { get; set; }
            string Quality { get; set; }
            DateTime ReadingTime { get; set; }
            string Signal { get; set; }
            string Weak { get; set; }
            string Altitude { get; set; }
            string AftField { get; set; }
            string StarboardField { get; set; }
            string PortField { get; set; }
            string VerticalField { get; set; }
            string Pitch { get; set; }
            string Roll { get; set; }
            string Heading { get; set; }
            bool GetNext();
            bool Open();
            void SetSampleFilePath(string surveyFilePath);

        }
    }
}
