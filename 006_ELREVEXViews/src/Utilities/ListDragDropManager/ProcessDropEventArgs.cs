/*
 * Describes one drop inside an observable collection: the collection, the dragged item, its old
 * and new indexes, and the allowed effects. All of these are fixed at construction. Only Effects
 * is writable, so a handler can report the effect it applied back to whoever raised the event.
 */
namespace ELREVEX.Views.Utilities.ListDragDropManager
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows;

	public class ProcessDropEventArgs<ItemType> : EventArgs where ItemType : class
	{
		/// <summary>
		/// Internal, so only this assembly can create instances.
		/// </summary>
		internal ProcessDropEventArgs(
			ObservableCollection<ItemType> itemsSource,
			ItemType dataItem,
			int oldIndex,
			int newIndex,
			DragDropEffects allowedEffects)
		{
			this.itemsSource = itemsSource;
			this.dataItem = dataItem;
			this.oldIndex = oldIndex;
			this.newIndex = newIndex;
			this.allowedEffects = allowedEffects;
		}

		private DragDropEffects allowedEffects;
		private ItemType dataItem;
		/// <summary>
		/// Starts as DragDropEffects.None, the zero value, until a handler assigns it.
		/// </summary>
		private DragDropEffects effects;
		private ObservableCollection<ItemType> itemsSource;
		private int newIndex;
		private int oldIndex;

		public ObservableCollection<ItemType> ItemsSource
		{
			get
			{
				return this.itemsSource;
			}
		}

		public ItemType DataItem
		{
			get
			{
				return this.dataItem;
			}
		}

		public int OldIndex
		{
			get
			{
				return this.oldIndex;
			}
		}

		public int NewIndex
		{
			get
			{
				return this.newIndex;
			}
		}

		public DragDropEffects AllowedEffects
		{
			get
			{
				return this.allowedEffects;
			}
		}

		public DragDropEffects Effects
		{
			get
			{
				return this.effects;
			}
			set
			{
				this.effects = value;
			}
		}
	}
}
