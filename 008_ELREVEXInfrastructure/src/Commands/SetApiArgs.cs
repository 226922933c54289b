/*
 * Names a target device descriptor and an API string, both optional.
 */
using ELREVEX.Infrastructure.Device;

namespace ELREVEX.Infrastructure.Commands
{
    public class SetApiArgs
    {
        public DeviceDescriptor? DeviceId { get; set; }
        public string? Api { get; set; } = null!;
    }
}
