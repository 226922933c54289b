/*
 * Internal mutable struct pairing a distance with an offset; as a value type, each copy is
 * independent.
 */
namespace ELREVEX.Model;

internal struct RecalculateArgs
{
    public double Distance;
    public double Offset;
}
