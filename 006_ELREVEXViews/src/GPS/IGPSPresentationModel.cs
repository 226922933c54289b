/*
 * Base GPS model exposing only an IGPS device; the GPS panel model extends it.
 */
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Unity;

namespace ELREVEX.Views.GPS
{
    public interface IGPSPresentationModel
    {
        IGPS GPS { get; set; }

    }
}
