/*
 * Carries an optional node identifier and an optional sensor flag string.
 */
namespace ELREVEX.Infrastructure.Commands
{
    public class ConfigureSensorCommandArgs
    {
        public string? NodeId { get; set; }
        public string? SensorFlag { get; set; }
    }
}
