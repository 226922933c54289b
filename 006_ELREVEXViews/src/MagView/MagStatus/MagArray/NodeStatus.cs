/*
 * Six node states, from Off (value zero) through Ok.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.MagView.MagStatus.MagArray;

public enum NodeStatus
{
	Off,
	Error,
	StartUp,
	HeatStabling,
	Scanning,
	Ok
}
