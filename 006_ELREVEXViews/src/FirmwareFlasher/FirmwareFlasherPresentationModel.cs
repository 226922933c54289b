/*
 * Wraps a firmware flasher view, linking the view back to this model at construction and opening
 * the view as a modal dialog.
 */
using Prism.Events;

namespace ELREVEX.Views.FirmwareFlasher
{
	public class FirmwareFlasherPresentationModel : IFirmwareFlasherPresentationModel
	{
        public FirmwareFlasherPresentationModel(IFirmwareFlasherView view)
        {
            // The view gets a back-reference to this model, so the pair must be built through this
            // constructor.
            this.View = view;
            view.Model = this;
        }

		public IFirmwareFlasherView View { get; set; }

        public void Show()
        {
            View.ShowDialog();
        }
	}
}
