/*
 * Shows the user settings whose names end in _IsShushed as bindable entries. Commands set all of
 * them on or off and save the user settings store. The constructor wires the three commands and
 * fills the list once from UserSettings.Default.
 */
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Configuration;
using ELREVEX.Infrastructure.Properties;
using System.Linq;

namespace ELREVEX.Views.Settings
{
	public class ShushedDialogSettingsViewModel : BaseViewModel
	{
		private ObservableCollection<BindableSettingsProperty> _settingsCollection = new ObservableCollection<BindableSettingsProperty>();

		public ObservableCollection<BindableSettingsProperty> SettingsCollection
		{
			get => _settingsCollection;
			set => this.SetValue(ref _settingsCollection, value, nameof(SettingsCollection));
		}

		public DelegateCommand SelectAllCommand { get; private set; }

		public DelegateCommand DeselectAllCommand { get; private set; }

		public DelegateCommand SaveCommand { get; private set; }

		public ShushedDialogSettingsViewModel()
		{
			this.SelectAllCommand = new DelegateCommand(this.selectAll);
			this.DeselectAllCommand = new DelegateCommand(this.deselectAll);
			this.SaveCommand = new DelegateCommand(this.save);
			this.SetCollection(UserSettings.Default.Properties);
		}

		private void selectAll()
		{
			// With no entries there is nothing to set, so the method returns before the loop.
			if (!this.SettingsCollection.Any())
				return;
			foreach (BindableSettingsProperty settingsProperty in this.SettingsCollection)
				settingsProperty.Value = true;
		}

		private void deselectAll()
		{
			if (!this.SettingsCollection.Any())
				return;
			foreach (BindableSettingsProperty settingsProperty in this.SettingsCollection)
				settingsProperty.Value = false;
		}

		private void save()
		{
			// Save writes the whole UserSettings store, not only the listed flags, so any other
			// changed settings are written too.
			UserSettings.Default.Save();
		}

		private void SetCollection(SettingsPropertyCollection properties)
		{
			// A null collection leaves the initial empty list in place, and every command then has
			// nothing to act on.
			if (properties == null)
				return;
			// Only the suppressed-dialog flags are listed. Each is wrapped so the view can bind to it,
			// and the list is ordered by Key so the display order does not depend on store order.
			var newList = (from SettingsProperty x in properties
						   where x.Name.EndsWith("_IsShushed")
						   select new BindableSettingsProperty(x)).ToList();
			// Assigning through the property replaces the initial empty collection with the
			// filtered, sorted one.
			this.SettingsCollection = new ObservableCollection<BindableSettingsProperty>(newList.OrderBy(x => x.Key));
		}
	}
}
