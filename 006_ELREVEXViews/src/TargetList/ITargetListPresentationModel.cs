/*
 * Contract for the target list model: an observable TargetVO collection with refresh, selection
 * and export of a chosen list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.TargetList;

public interface ITargetListPresentationModel
{
    ITargetListView View { get; set; }
    ObservableCollection<TargetVO> Targets { get; set; }
    void Refresh();
    void SelectTarget(TargetVO target);
    void ExportTargets(List<TargetVO> targets);
}
