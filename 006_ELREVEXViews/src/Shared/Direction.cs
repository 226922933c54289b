/*
 * Internal horizontal direction values, with None meaning no direction.
 */
namespace ELREVEX.Views.Shared;

internal enum Direction
{
    Left,
    Right,
    None,
}
