/*
 * Picks the destination cell template for an import column: locked columns get LockedTemplate and
 * unlocked ones get UnlockedTemplate. Items that are not ImportColumnViewModel fall back to the
 * base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Import;

internal class ImportColumnDestinationTemplateSelector : DataTemplateSelector
{
	public DataTemplate LockedTemplate { get; set; }
	public DataTemplate UnlockedTemplate { get; set; }

	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		if (item is ImportColumnViewModel col)
		{
			if (!col.IsLocked)
				return UnlockedTemplate;
			return LockedTemplate;
		}

		return base.SelectTemplate(item, container);
	}
}
