/*
 * Stores vector magnetometer readings and status records, one entity per ReadingTime. Save and
 * SaveStatus each convert the VO into an entity and add it through a newly resolved context. The
 * converters first look for a stored row with the same ReadingTime and return it unchanged if
 * found; they build a new entity from the VO only when none exists. Results are true when
 * SaveChanges writes a row, and database errors are logged and become false.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System;
using System.Linq;
using Unity;

namespace ELREVEX.DataAccess
{
    public class VectorMagReadingStorage : StorageBase
    {
        public VectorMagReadingStorage(IUnityContainer container) : base(container)
        {
        }

        public bool SaveStatus(VectorMagStatusVO vec)
        {
            var context = Container.Resolve<BOBDbContext>();
            // Conversion runs its own lookup before the try, so a failing query there reaches the
            // caller instead of being logged.
            var vecEfCore = VectorMagStatusFromVO(vec);

            try
            {
                context.VectorMagStatus.Add(vecEfCore);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        /// <summary>
        /// Each call does one Add and one SaveChanges, so every reading is committed on its own
        /// rather than batched with others.
        /// </summary>
        public bool Save(VectorMagReadingVO vec)
        {
            var context = Container.Resolve<BOBDbContext>();
            var vecEfCore = VectorMagReadingFromVO(vec);

            try
            {
                context.VectorMagReading.Add(vecEfCore);
                return context.SaveChanges() > 0;
            }
            catch (Exception e)
            {
                LogException(e, true);
            }
            return false;
        }

        /// <summary>
        /// A null SystemTime becomes the current UTC time and a null Flag becomes 0. Every other
        /// nullable sensor value goes through DoubleOrNaN.
        /// </summary>
        private static VectorMagReadingVO VectorMagReadingToVO(VectorMagReading vmr)
        {
            return new VectorMagReadingVO
            {
                ReadingTime = vmr.ReadingTime,
                SystemTime = vmr.SystemTime ?? DateTime.UtcNow,
                Pitch = vmr.Pitch.DoubleOrNaN(),
                Roll = vmr.Roll.DoubleOrNaN(),
                Heading = vmr.Heading.DoubleOrNaN(),
                MagX = vmr.MagX.DoubleOrNaN(),
                MagY = vmr.MagY.DoubleOrNaN(),
                MagZ = vmr.MagZ.DoubleOrNaN(),
                GyroX = vmr.GyroX.DoubleOrNaN(),
                GyroY = vmr.GyroY.DoubleOrNaN(),
                GyroZ = vmr.GyroZ.DoubleOrNaN(),
                AccX = vmr.AccX.DoubleOrNaN(),
                AccY = vmr.AccY.DoubleOrNaN(),
                AccZ = vmr.AccZ.DoubleOrNaN(),
                ImuMagX = vmr.ImuMagX.DoubleOrNaN(),
                ImuMagY = vmr.ImuMagY.DoubleOrNaN(),
                ImuMagZ = vmr.ImuMagZ.DoubleOrNaN(),
                Flag = vmr.Flag ?? 0,
                TiltX = vmr.TiltX.DoubleOrNaN(),
                TiltY = vmr.TiltY.DoubleOrNaN(),
                SensorTemperature = vmr.SensorTemperature.DoubleOrNaN()
            };
        }

        /// <summary>
        /// Carries only temperature, pitch and roll across, with Flag always 0, whereas
        /// VectorMagStatusFromVO also stores TiltX and TiltY.
        /// </summary>
        private static VectorMagStatusVO VectorMagStatusToVO(VectorMagStatus vms)
        {
            return new VectorMagStatusVO
            {
                ReadingTime = vms.ReadingTime,
                SystemTime = vms.SystemTime ?? DateTime.UtcNow,
                SensorTemperature = vms.SensorTemperature.DoubleOrNaN(),
                Pitch = vms.Pitch.DoubleOrNaN(),
                Roll = vms.Roll.DoubleOrNaN(),
                Flag = 0
            };
        }

        private static VectorMagReading VectorMagReadingFromVO(VectorMagReadingVO vmrVO)
        {
            // Resolves its own context, which is separate from the caller's unless the container
            // hands back the same instance.
            var context = Container.Resolve<BOBDbContext>();
            // When a row with this ReadingTime already exists, none of the VO's values are applied
            // to it.
            var existing = context.VectorMagReading.FirstOrDefault(x => x.ReadingTime == vmrVO.ReadingTime);
            existing ??= new VectorMagReading
            {
                ReadingTime = vmrVO.ReadingTime,
                SystemTime = vmrVO.SystemTime,
                MagX = vmrVO.MagX,
                MagY = vmrVO.MagY,
                MagZ = vmrVO.MagZ,
                Pitch = vmrVO.Pitch,
                Roll = vmrVO.Roll,
                Heading = vmrVO.Heading,
                ImuMagX = vmrVO.ImuMagX,
                ImuMagY = vmrVO.ImuMagY,
                ImuMagZ = vmrVO.ImuMagZ,
                GyroX = vmrVO.GyroX,
                GyroY = vmrVO.GyroY,
                GyroZ = vmrVO.GyroZ,
                AccX = vmrVO.AccX,
                AccY = vmrVO.AccY,
                AccZ = vmrVO.AccZ,
                Flag = vmrVO.Flag,
                TiltX = vmrVO.TiltX,
                TiltY = vmrVO.TiltY,
                SensorTemperature = vmrVO.SensorTemperature,
            };
            return existing;
        }

        private static VectorMagStatus VectorMagStatusFromVO(VectorMagStatusVO vmsVO)
        {
            var context = Container.Resolve<BOBDbContext>();
            var existing = context.VectorMagStatus.FirstOrDefault(x => x.ReadingTime == vmsVO.ReadingTime);
            existing ??= new VectorMagStatus
            {
                ReadingTime = vmsVO.ReadingTime,
                SystemTime = vmsVO.SystemTime,
                SensorTemperature = vmsVO.SensorTemperature.DoubleOrEFCoreNull(),
                Pitch = vmsVO.Pitch.DoubleOrEFCoreNull(),
                Roll = vmsVO.Roll.DoubleOrEFCoreNull(),
                TiltX = vmsVO.TiltX.DoubleOrEFCoreNull(),
                TiltY = vmsVO.TiltY.DoubleOrEFCoreNull()
            };
            return existing;
        }
    }
}
