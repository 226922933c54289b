namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Basic import interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IImportModel<T>
    {
        /// <summary>
        /// Add an item to the collection <see cref="T"/>.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool Add(T obj);

        /// <summary>
        /// Load the items from file or serial port.
        /// </summary>
        void Load();
    }
}
