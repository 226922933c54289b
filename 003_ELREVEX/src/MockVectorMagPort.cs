/*
 * Generates random vector magnetometer sentences. The "!" sentence holds a time, a packed field
 * vector, three angles and nine further floats. When housekeeping is on, a "&" status sentence is
 * added every tenth reading. Each sentence has the form marker, HHmmss.mmm time, a space, the
 * payload, "*", then the checksum from CalcChecksum. Binary payloads are packed into byte arrays
 * and Base64 encoded. RespondToCommand toggles the two sentence kinds and passes time commands to
 * the base port. The status scale factors are copied from app settings into static properties
 * shared by all instances.
 */
using ELREVEX.Infrastructure.ExtensionMethods;
using Prism.Events;
using System;
using System.Text;
using System.Timers;
using Unity;

namespace ELREVEX.SerialCom
{
    public class MockVectorMagPort : MockMagFilePort
    {
        /// <summary>
        /// Not read by any member of the mock ports.
        /// </summary>
        protected const double MagScaleFactor = 0.0077486038;

        public MockVectorMagPort(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            // These static values stay NaN until a constructor runs, and every construction
            // overwrites them for all instances.
            SensorTemperatureScale = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTemperatureScale"];
            SensorTemperatureOffset = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTemperatureOffset"];
            TiltXScale = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTiltXScale"];
            TiltYScale = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTiltYScale"];
            TiltXOffset = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTiltXOffset"];
            TiltYOffset = Infrastructure.AppSettings.VectorMagScaleFactors["StatusTiltYOffset"];
            IsFluxGateSampling = true;
            SamplePeriod = 100;

            TimeOffset = TimeSpan.FromSeconds(double.Parse(Infrastructure.Utils.SafeGetAppSetting("VectorMag.Simulator.TimeOffset", "0.0"), Infrastructure.Utils.AppSettingsCulture));
        }

        protected static double SensorTemperatureScale { get; private set; } = double.NaN;
        protected static double SensorTemperatureOffset { get; private set; } = double.NaN;
        protected static double TiltXScale { get; private set; } = double.NaN;
        protected static double TiltYScale { get; private set; } = double.NaN;
        protected static double TiltXOffset { get; private set; } = double.NaN;
        protected static double TiltYOffset { get; private set; } = double.NaN;

        protected bool IsFluxGateSampling { get; set; }

        protected bool IsVectorMagStatusSampling { get; set; }

        private int readingCount = 0;

        protected override string GetReading()
        {
            // readingCount grows even when neither kind of sampling is on, so the every-12th and
            // every-10th patterns follow the number of calls.
            readingCount++;
            string timeStr = GetTimeString();
            string reading = "";
            string chkSum;

            if (IsFluxGateSampling)
            {
                int baseReading = 5549386;
                string vector = GetMagVector(baseReading);
                string angles = GetAngles();
                string imuVectorsStr = GetImuVectors();

                reading += $"!{timeStr} {vector} {angles} {imuVectorsStr}*";
                chkSum = CalcChecksum(reading);

                // Every 12th reading loses the character at index 14 after its checksum was
                // computed, so that sentence no longer matches its checksum. Index 14 is the third
                // character of the vector field: it comes after "!", six time digits, ".", three
                // millisecond digits and a space.
                if (readingCount % 12 == 0)
                    reading = reading.Remove(14, 1);

                reading += chkSum + EOL;
            }

            if (IsVectorMagStatusSampling)
            {
                // With fluxgate sampling off, the status sentence is the whole reading; otherwise
                // it follows the "!" sentence.
                if (readingCount % 10 == 0)
                {
                    string statusB64Str = GetStatusB64();
                    string statusReading = $"&{timeStr} {statusB64Str}*";
                    var chkSum2 = CalcChecksum(statusReading);

                    reading += statusReading + chkSum2 + EOL;
                }
            }

            return reading;
        }

        protected string GetTimeString()
        {
            DateTime time = DateTime.UtcNow + TimeOffset;
            // For 13:05:09.042 this gives "130509.042".
            return $"{time:HHmmss}.{time.Millisecond:000}";
        }

        protected string GetMagVector(int baseReading)
        {
            // Next(-15, 15) yields -15 to 14, so each axis lies within that range of baseReading,
            // and z is negated.
            int x = Random.Next(-15, 15) + baseReading;
            int y = Random.Next(-15, 15) + baseReading;
            int z = -(Random.Next(-15, 15) + baseReading);

            return PackIntVectorToBase64(x, y, z);
        }

        protected string GetAngles()
        {
            // Roll spans -2.00 to 1.99; pitch and yaw span -1.00 to 0.99. The 12 packed bytes give
            // 16 Base64 characters.
            float roll = Random.Next(-200, 200) / 100.0f;
            float pitch = Random.Next(-100, 100) / 100.0f;
            float yaw = Random.Next(-100, 100) / 100.0f;

            return PackFloatsToBase64(roll, pitch, yaw);
        }

        protected string GetImuVectors()
        {
            // The nine floats fall in fixed bands, e.g. gx 10 to 20, gy -20 to -10, and the three
            // m values 42.64 to 44.64. Each takes 4 bytes of the 36-byte array, which Base64 turns
            // into 48 characters.
            float gx = (float)Random.NextDouble() * 10.0f + 10;
            float gy = (float)Random.NextDouble() * 10.0f - 20;
            float gz = (float)Random.NextDouble() * 10.0f + 35;
            float roll = (float)Random.NextDouble() * 10.0f + 220;
            float pitch = (float)Random.NextDouble() * 10.0f + 250;
            float yaw = (float)Random.NextDouble() * 10.0f + 100;
            float mx = (float)Random.NextDouble() * 2 + 42.64f;
            float my = (float)Random.NextDouble() * 2 + 42.64f;
            float mz = (float)Random.NextDouble() * 2 + 42.64f;

            var imuVectors = new byte[12 * 3];
            int offset = 0;
            AddFloatToBytes(imuVectors, gx, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, gy, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, gz, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, roll, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, pitch, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, yaw, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, mx, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, my, offset);
            offset += 4;
            AddFloatToBytes(imuVectors, mz, offset);
            return Convert.ToBase64String(imuVectors);
        }


        protected string GetStatusB64()
        {
            // Values are turned into raw counts by inverting raw * scale + offset, then truncated
            // to short. Temperature is 19.5 to 20.499 before this scaling.
            double pitch = Random.Next(-200, 200) / 1000.0;
            double roll = Random.Next(-100, 100) / 1000.0;
            double temperature = (Random.Next(-500, 500) / 1000.0) + 20.0;

            short xTilt = (short)((Math.Sin(roll.DegToRad()) - TiltXOffset) / TiltXScale);
            short yTilt = (short)((Math.Sin(pitch.DegToRad()) - TiltYOffset) / TiltYScale);
            short temp = (short)((temperature - SensorTemperatureOffset) / SensorTemperatureScale);

            // Unlike the other payloads, these shorts keep BitConverter's native byte order. They
            // are laid out as temperature, x tilt, y tilt, and the 6 bytes give 8 Base64
            // characters.
            byte[] binBytes = new byte[6];
            CopyTo(BitConverter.GetBytes(temp), binBytes, 0, 2);
            CopyTo(BitConverter.GetBytes(xTilt), binBytes, 2, 2);
            CopyTo(BitConverter.GetBytes(yTilt), binBytes, 4, 2);

            return Convert.ToBase64String(binBytes);
        }

        private void AddFloatToBytes(byte[] byteArray, float theFloat, int offset)
        {
            // Reverses the float's 4 bytes into byteArray at offset, the same way the packers
            // below do.
            byte[] src = BitConverter.GetBytes(theFloat);
            CopyBackwardsTo(BitConverter.GetBytes(theFloat), byteArray, offset, src.Length);
        }

        private static string PackFloatsToBase64(float roll, float pitch, float yaw)
        {
            byte[] rollBytes = BitConverter.GetBytes(roll);
            byte[] pitchBytes = BitConverter.GetBytes(pitch);
            byte[] yawBytes = BitConverter.GetBytes(yaw);

            byte[] binBytes = new byte[12];
            int offset = 0;
            CopyBackwardsTo(rollBytes, binBytes, offset, 4);
            offset += 4;
            CopyBackwardsTo(pitchBytes, binBytes, offset, 4);
            offset += 4;
            CopyBackwardsTo(yawBytes, binBytes, offset, 4);
            offset += 4;

            return Convert.ToBase64String(binBytes);
        }

        /// <summary>
        /// Keeps only the lowest bytesPerInt bytes of each int, most significant first on a
        /// little-endian machine. With 3 bytes this covers -8388608 to 8388607 in two's complement,
        /// so 5549386 fits, and 9 bytes give 12 Base64 characters.
        /// </summary>
        private static string PackIntVectorToBase64(int x, int y, int z, int bytesPerInt = 3)
        {
            byte[] xBytes = BitConverter.GetBytes(x);
            byte[] yBytes = BitConverter.GetBytes(y);
            byte[] zBytes = BitConverter.GetBytes(z);

            byte[] binBytes = new byte[bytesPerInt * 3];
            int offset = 0;
            CopyBackwardsTo(xBytes, binBytes, offset, bytesPerInt);
            offset += bytesPerInt;
            CopyBackwardsTo(yBytes, binBytes, offset, bytesPerInt);
            offset += bytesPerInt;
            CopyBackwardsTo(zBytes, binBytes, offset, bytesPerInt);
            offset += bytesPerInt;

            return Convert.ToBase64String(binBytes);
        }

        static void CopyTo(byte[] bytes, byte[] vector, int offset, int bytesPerInt)
        {
            for (int i = 0; i < bytesPerInt; i++)
            {
                vector[i + offset] = bytes[i];
            }
        }

        /// <summary>
        /// Writes the first bytesPerInt source bytes in reverse order: vector[offset] gets
        /// bytes[bytesPerInt - 1], and vector[offset + bytesPerInt - 1] gets bytes[0].
        /// </summary>
        static void CopyBackwardsTo(byte[] bytes, byte[] vector, int offset, int bytesPerInt)
        {
            for (int i = bytesPerInt - 1; i >= 0; i--)
                vector[i + offset] = bytes[bytesPerInt - 1 - i];
        }

        public static char ChecksumDelimiter = '*';
        public static string InvalidChecksum = "XX";

        public static string CalcChecksum(string sentence)
        {
            if (sentence == null || sentence.Length < 3)
                return InvalidChecksum;

            // The XOR runs from index 1, skipping the marker, up to just before the first '*'. For
            // example, "!AB*" gives 0x41 ^ 0x42 = 0x03, returned as "03". Without a '*', j is -1
            // and only sentence[1] is used.
            int i = 1;
            int j = sentence.IndexOf(ChecksumDelimiter);
            int checksum = System.Convert.ToByte(sentence[i]);

            for (int ix = i + 1; ix < j; ix++)
            {
                checksum ^= System.Convert.ToByte(sentence[ix]);
            }

            return checksum.ToString("X2");
        }

        protected override string RespondToCommand(string command)
        {
            string result = EOL;

            // While the base port is waiting for a time value, any numeric command goes to
            // HandleTimeSetting before the letter switch is reached.
            if (ExpectingTimeSetting && int.TryParse(command, out int timeValue))
                return HandleTimeSetting(command, timeValue, result);

            switch (command)
            {
                case "H":
                    IsVectorMagStatusSampling = true;
                    return "Vector Mag housekeeping data on" + result;
                case "h":
                    IsVectorMagStatusSampling = false;
                    return "Vector Mag houskeeping data off" + result;
                case "F":
                    IsFluxGateSampling = true;
                    // F also starts CycleTimer. By contrast, f only clears its flag and leaves the
                    // timer running.
                    CycleTimer.Start();
                    return "Vector Mag data on" + result;
                case "f":
                    IsFluxGateSampling = false;
                    return "Vector Mag data off" + result;
                case "t":
                    return base.RespondToCommand(command);
                case "T":
                    return base.RespondToCommand(command);
                case " ":
                    return base.RespondToCommand(command);
                default:
                    // Unknown commands get only EOL.
                    return result;
            }
        }
    }
}
