/*
 * Adds ReadingTime to DeviceRO; with no Load override, any field throws.
 */
using System;

namespace ELREVEX.Parsing.Responses;

public class ReadingRO : DeviceRO
{
    public DateTime ReadingTime { get; set; }
}
