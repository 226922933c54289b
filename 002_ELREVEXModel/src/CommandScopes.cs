/*
 * Bit flags that combine with |: None has no bits set, and All (~0) sets every bit, so it contains
 * Marker, Guideline and any later flag.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Logging;
using System;

namespace ELREVEX.Model
{
    [Flags] public enum CommandScopes {
        None = 0,
        Marker = 1,
        Guideline = 2, All = ~0,
    }
}
