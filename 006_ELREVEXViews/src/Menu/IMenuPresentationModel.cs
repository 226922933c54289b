/*
 * Menu model contract with its view, mag, web server and array flags, update calls, a device
 * terminal opener and an about box.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Model;

namespace ELREVEX.Views.Menu;

public interface IMenuPresentationModel
{
	IMenuView View { get; set; }
	IMag Mag { get; set; }
	bool IsWebServerEnabled { get; set; }
	bool IsMagArray { get; set; }
	void InstallUpdate ();
	void OpenDeviceTerminal (DeviceType device, string title);
	void ShowAboutBox ();
	void GoToUpdateSite ();
}
