namespace ELREVEX.Infrastructure
{
    using System;

    /// <summary>
    /// Gets a time from an item.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    /// <param name="item">The item.</param>
    /// <returns>The time.</returns>
    public delegate DateTime GetTimeDelegate<T>(T item);
}
