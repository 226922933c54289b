using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Time-ordered layback changes, each taking effect from its time.
/// </summary>
public interface ILaybackHistory
{
    List<LaybackChangeVO> Changes { get; }

    /// <summary>
    /// Falls back to the current settings when no logged change exists.
    /// </summary>
    LaybackChangeVO LastOrCurrent { get; }

    bool IsEmpty { get; }
    bool IsApplied { get; }
    LaybackChangeVO Current { get; }

    ILaybackHistory Load();

    void SetApplied();

    bool Add(LaybackChangeVO newLbc);

    /// <summary>
    /// Removes the vo with the same ID as the given object
    /// </summary>
    /// <param name="laybackChangeVO"></param>
    /// <returns></returns>
    bool Delete(LaybackChangeVO laybackChangeVO);

    /// <summary>
    /// Returns the change in force at theTime.
    /// </summary>
    LaybackChangeVO FindLayback(DateTime theTime);

    /// <summary>
    /// Replace the object with the same id as given
    /// </summary>
    /// <param name="laybackChangeVO"></param>
    /// <returns></returns>
    bool Edit(LaybackChangeVO laybackChangeVO);

    /// <summary>
    /// Markers for layback changes belong to this group.
    /// </summary>
    int GetLaybackMarkerGroupId();
}
