using System.Collections.Generic;

namespace ELREVEX.Model
{
    /// <summary>
    /// Several device connections presented as one connection; the list holds the members.
    /// </summary>
    public interface IMultiDeviceConnection : IDeviceConnection, IList<IDeviceConnection>
    {
        int SlotId { get; set; }
    }
}
