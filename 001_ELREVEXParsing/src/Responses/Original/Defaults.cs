using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Parsing.Responses.Original
{
    /// <summary>
    /// Default values of SensorSlotVO's optional constructor arguments: the same sensor type the
    /// parameterless constructor leaves.
    /// </summary>
    public static class Defaults
    {
        public const SensorType Type = default(SensorType);
    }
}
