/*
 * Shows a LaybackHistoryVM's layback changes in a grid whose collection view hides deleted
 * entries. The view model is the DataContext and loads its history when the control initializes.
 * Deletion, by the Delete button or a bare Space on a selected cell, asks the user once and marks
 * each selected entry deleted through its SetDeletedCommand. It then refreshes the view so the
 * filter drops those entries.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.ComponentModel;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Dialogs;

namespace ELREVEX.Views.Layback
{
	/// <summary>
	/// Interaction logic for LaybackHistoryGrid.xaml
	/// </summary>
	public partial class LaybackHistoryGrid : UserControl
	{
		public LaybackHistoryVM ViewModel
		{
			get => DataContext as LaybackHistoryVM;
			set => DataContext = value;
		}

		public LaybackHistoryGrid(LaybackHistoryVM laybackHistoryVm)
		{
			// Set before InitializeComponent so the view model is already in place when
			// OnInitialized runs and loads the history.
			DataContext = laybackHistoryVm;
			InitializeComponent();
		}

		public LaybackHistoryGrid()
		{
			InitializeComponent();
		}

		#region Event Handlers

		protected override void OnInitialized(EventArgs e)
		{
			ViewModel?.LoadFromLaybackHistory();
			base.OnInitialized(e);
		}

		private void TheListView_KeyUp(object sender, KeyEventArgs e)
		{
			// Space is ignored while a row is being edited or added, so typing a space into a cell
			// never deletes rows.
			if (CollectionViewSource.GetDefaultView(TheListView.ItemsSource) is IEditableCollectionView laybackView)
				if (laybackView.IsEditingItem || laybackView.IsAddingNew)
					return;

			if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key == Key.Space && e.OriginalSource is DataGridCell)
				DeleteSelected();
		}

		private void DeleteSelected()
		{
			var selection = TheListView.SelectedItems.Cast<LaybackChangeVM>().ToList();
			if (selection.Count <= 0) return;

			if (selection.Count > 0)
				if (User.Ask(Question.DeleteLaybackMarkers) != ModalMessageBox.Ok)
					return;

			foreach (var historyItem in selection)
			{
				historyItem.SetDeletedCommand.Execute(null);
			}
				
			//Refresh list, to trigger filter
			if (CollectionViewSource.GetDefaultView(TheListView.ItemsSource) is IEditableCollectionView laybackView)
				if (!laybackView.IsEditingItem && !laybackView.IsAddingNew)
					CollectionViewSource.GetDefaultView(TheListView.ItemsSource).Refresh();
		}

		/// <summary>
		/// Accepts only LaybackChangeVM items without a Deleted time; any other item is hidden too.
		/// </summary>
		private void DataGridSourceCollection_OnFilter(object sender, FilterEventArgs e)
		{
			if (e.Item is LaybackChangeVM item && !item.IsDeleted) return;
			e.Accepted = false;
		}

		private void AddLaybackButton_OnClick(object sender, RoutedEventArgs e)
		{
			ViewModel?.AddNewLaybackCommand.Execute(null);
		}

		private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
		{
			DeleteSelected();
		}

		#endregion

	}
}
