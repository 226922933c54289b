/*
 * Menu view holding only a settable menu presentation model.
 */
using System.Windows;
using System.Windows.Forms;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Menu;

public interface IMenuView
{
	IMenuPresentationModel Model { get; set; }
}
