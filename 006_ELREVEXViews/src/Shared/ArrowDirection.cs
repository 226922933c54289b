/*
 * Arrow direction values, which include both directions and none.
 */
namespace ELREVEX.Views.Shared;

public enum ArrowDirection
{
    Up,
    Down,
    Both,
    None,
}
