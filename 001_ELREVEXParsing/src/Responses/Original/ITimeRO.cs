using System;

namespace ELREVEX.Parsing.Responses.Original
{
    /// <summary>
    /// A response carrying both its arrival time and a time reported inside the response.
    /// </summary>
    public interface ITimeRO
    {
        DateTime TimeReceived { get; set; }

        /// <summary>
        /// This represents a time field in a ResultObject.
        /// </summary>
        DateTime Time { get; set; }
    }
}
