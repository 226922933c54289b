namespace ELREVEX.Model.Annotations;

/// <summary>
/// The values are numbered explicitly, so reordering the members keeps their numbers.
/// </summary>
public enum AssertionConditionType
{
    IS_TRUE = 0,    // conditional expression is true
    IS_FALSE = 1,   // conditional expression is false
    IS_NULL = 2,    // reference is null
    IS_NOT_NULL = 3  // reference is not null
}
