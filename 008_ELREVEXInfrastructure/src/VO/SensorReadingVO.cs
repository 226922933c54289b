namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// Base for readings stored with a database id and the id of the slot that provided them.
/// </summary>
public abstract class SensorReadingVO
{
    /// <summary>
    /// sensor reading Id in database
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The direct id of the device, decoder, DecoderSlot, DeviceSlot whatever it is the direct provider of this reading VO
    /// </summary>
    public int SlotId { get; set; }
}
