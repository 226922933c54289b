/*
 * Records magnetometer status changes in the MagStatus table and converts status and
 * layback-change entities to and from their VOs. CreateMagStatus builds a raw INSERT for one
 * column whose name is chosen at run time, and returns whether a row was written. The static
 * converters map field by field, and the status EntityToVO expects every nullable column it reads
 * to hold a value.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System;
using Microsoft.EntityFrameworkCore;
using Unity;

namespace ELREVEX.DataAccess
{
    public class MagStatusStorage : StorageBase
    {
        public MagStatusStorage(IUnityContainer container) : base( container )
        {
        }

        /// <summary>
        /// Returns false after logging when the INSERT throws.
        /// </summary>
        public static bool CreateMagStatus( int magID, string fieldName, string value )
        {
            try
            {
                BOBDbContext dbContext = Container.Resolve<BOBDbContext>();
                // fieldName is wrapped in brackets with each ] doubled, so a]b is written as
                // [a]]b], and a null name gives []. The {{0}} and {{1}} escapes survive
                // interpolation as {0} and {1}, which ExecuteSqlRaw binds as parameters.
                string sqlString = $@"INSERT INTO MagStatus 
                              ([StatusChangeTime], [{fieldName?.Replace( "]", "]]" )}]) 
                              VALUES ( {{0}}, {{1}} )";

                // The time is passed as the string from ToSqlString(true), and a null value is
                // sent as an empty string.
                int rowsAffected = dbContext.Database.ExecuteSqlRaw( sqlString, DateTime.UtcNow.ToSqlString( true ), value ?? string.Empty );
                // The INSERT has already run in ExecuteSqlRaw, so its row count decides the result.
                return rowsAffected > 0;
            }
            catch( Exception ex )
            {
                LogException( ex );
            }

            return false;
        }

        /// <summary>
        /// Each .Value throws InvalidOperationException when its column is null, and the cast
        /// truncates Amperage to an int. Enum.Parse ignores case but throws when LongDeflect
        /// matches no LongDeflectSetting name.
        /// </summary>
        static MagStatusVO EntityToVO( MagStatus magStatus )
        {
            return new MagStatusVO()
            {
                Voltage = magStatus.Voltage.Value,
                Amperage = (int)magStatus.Amperage.Value,
                UnitNumber = magStatus.UnitNumber,
                AutoTuning = magStatus.AutoTuning,
                TuningValue = magStatus.TuningValue.Value,
                LongDeflect = (LongDeflectSetting)Enum.Parse( typeof( LongDeflectSetting ), magStatus.LongDeflect, true ),
                OverhauserSensor = magStatus.OverhauserSensorOn.Value,
                CheckSum = magStatus.Checksum,
                PressureZeroLevel = magStatus.PressureZeroLevel.Value,
                ToggleRf = magStatus.Rfon.Value,
                SetFor = magStatus.SelectedPortType,
                PressureScale = magStatus.PressureScale.Value,
                Resolution = magStatus.PressureResolution.Value
            };
        }

        /// <summary>
        /// StatusChangeTime is set when the entity is built, not taken from the VO.
        /// PressureResolution and SelectedPortType are carried over, as EntityToVO reads them.
        /// </summary>
        static MagStatus EntityFromVO( MagStatusVO magStatusVO )
        {
            // LongDeflect is stored as the enum's name, the form EntityToVO parses back.
            return new MagStatus()
            {
                StatusChangeTime = DateTime.UtcNow,
                AutoTuning= magStatusVO.AutoTuning,
                TuningValue = magStatusVO.TuningValue,
                Voltage = magStatusVO.Voltage,
                Amperage = magStatusVO.Amperage,
                PressureZeroLevel = magStatusVO.PressureZeroLevel,
                PressureScale = magStatusVO.PressureScale,
                PressureResolution = magStatusVO.Resolution,
                SelectedPortType = magStatusVO.SetFor,
                LongDeflect = magStatusVO.LongDeflect.ToString(),
                Checksum = magStatusVO.CheckSum,
                OverhauserSensorOn = magStatusVO.OverhauserSensor,
                Rfon = magStatusVO.ToggleRf,
                UnitNumber = magStatusVO.UnitNumber
            };
        }

        /// <summary>
        /// Copies ChangeTime, Offset and Distance unchanged, so this method and the matching
        /// EntityToVO round-trip a layback change.
        /// </summary>
        static EFCore.LaybackChange EntityFromVO( LaybackChangeVO laybackChangeVo )
        {
            return new EFCore.LaybackChange()
            {
                ChangeTime = laybackChangeVo.ChangeTime,
                Offset = laybackChangeVo.Offset,
                Distance = laybackChangeVo.Distance
            };
        }

        static LaybackChangeVO EntityToVO( EFCore.LaybackChange laybackChange )
        {
            return new LaybackChangeVO()
            {
                ChangeTime = laybackChange.ChangeTime,
                Distance = laybackChange.Distance,
                Offset = laybackChange.Offset
            };
        }
    }
}
