/*
 * Target store contract: list access, bool-returning add, edit, delete and delete-all, a Load
 * step, cloning, and an observable collection sorted in a chosen order.
 */
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

public interface ITarget
{
    List<TargetVO> Targets { get; }
    bool Add(TargetVO Target);

    bool Delete(TargetVO Target);

    bool Edit(TargetVO Target);

    ObservableCollection<TargetVO> GetTargetsAsCollection(Target.SortOrder order);

    void Load();

    List<TargetVO> CloneTargets();

    bool DeleteAll();
}
