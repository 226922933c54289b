/*
 * Pairs text to send with a target device descriptor; the single-argument form targets a
 * descriptor whose proxy id is Guid.Empty.
 */
using ELREVEX.Infrastructure.Device;

namespace ELREVEX.Infrastructure.Commands;

public class SendTextArgs
{
    public SendTextArgs(string text)
    {
        // Other fields of this descriptor stay at their defaults, so its slot is None.
        DeviceDescriptor = new DeviceDescriptor { ProxyId = Guid.Empty };
        Text = text;
    }

    public SendTextArgs(IDeviceDescriptor deviceDescriptor, string text)
    {
        DeviceDescriptor = deviceDescriptor;
        Text = text;
    }
    public IDeviceDescriptor? DeviceDescriptor { get; set; }

    public string? Text { get; set; }
}
