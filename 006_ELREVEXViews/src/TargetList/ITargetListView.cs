/*
 * View contract for the target list, letting the model select a target.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.TargetList;

public interface ITargetListView
{
    ITargetListPresentationModel Model { get; set; }

    void SelectTarget(TargetVO targetVO);
}
