using System;
using System.Collections.ObjectModel;

namespace ELREVEX.Parsing.Responses
{
    /// <summary>
    /// A response object built from device output, stamped with its time of arrival.
    /// </summary>
    public interface IDeviceRO
    {
        DateTime TimeReceived { get; set; }
        string ResponseName { get; set; }

        /// <summary>
        /// This converts a Collection of ResponseFields into actual parameters.
        /// </summary>
        void LoadFromResponseFields(Collection<ResponseField> responseFields);
    }
}
