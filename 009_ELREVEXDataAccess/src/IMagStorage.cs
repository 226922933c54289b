/*
 * Declares storage for the magnetometer structure: updating it, reading it back and recording
 * sensor slot changes.
 */
using ELREVEX.Infrastructure;
using System.Threading.Tasks;

namespace ELREVEX.DataAccess
{
	public interface IMagStorage
	{
		/// <summary>
		/// ensureCreated defaults to true when callers omit it.
		/// </summary>
		bool UpdateMagnetometer(MagStructure stru, bool ensureCreated = true);
		MagStructure GetStructure();
		Task<bool> CreateSensorSlotChangeAsync(MagStructure structure);
	}
}
