/*
 * Factory that builds guide grid view models from an existing grid or null, and offers
 * get-or-create and close-all for dialogs.
 */
using Microsoft.Extensions.DependencyInjection;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideGridDialogFactory
{
    GuideGridDialogViewModel CreateViewModel(GuideGridVO? existing);
    GuideGridDialog GetOrCreateDialog();
    void CloseAll();
}
