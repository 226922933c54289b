/*
 * A control that lists SeriesVM items in a list box and keeps each item's Series.IsSelected and
 * Series.IsVisible flags in step with the list box and its check boxes. Setting ItemsSource
 * subscribes to the collection's changes, so the control collapses while the collection is null or
 * empty and shows again once it has items. Selection flows both ways: TheListBox_SelectionChanged
 * writes the list box selection onto the series flags, and UpdateSelectionFromSeries applies the
 * flags back to the list box after a path visibility click. Changes are reported to ancestors
 * through the bubbling routed events SelectionChanged, VisibilityChanged and IsExpandedChanged.
 */
using System.Windows;
using ELREVEX.Infrastructure.Analysis;

using ELREVEX.Model.Analysis;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Linq;

namespace ELREVEX.Views.SeriesSelector
{
    public partial class SeriesSubList : UserControl
    {
        #region Private member variables...........................................
        #endregion Private member variables....................................... 
        #region Public Properties..................................................
        /// <summary>
        /// The series shown in the list; replacing the collection moves the CollectionChanged
        /// subscription from the old collection to the new one.
        /// </summary>
        public ObservableCollection<SeriesVM> ItemsSource
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so the control stays visible until a collection is first assigned and
        /// the change callback runs.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                                        typeof(ObservableCollection<SeriesVM>),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata((ObservableCollection<SeriesVM>)null,
                                                                      OnItemsSourceChanged));
        /// <summary>
        /// Static callback required by the registration; it forwards to the instance method so
        /// subclasses can override the handling.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SeriesSubList)d).OnItemsSourceChanged(e);
        }
        protected virtual void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // An empty or missing list collapses the whole control; it is shown again once the
            // collection has items.
            if (e.OldValue is ObservableCollection<SeriesVM> oldItems)
                oldItems.CollectionChanged -= ItemsSource_CollectionChanged;
            // The old collection is unhooked first, so later changes to a replaced collection no
            // longer collapse or show this control.
            if (ItemsSource != null)
                ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            UpdateVisibilityFromItems();

            // ShowAny is recomputed only when the collection itself is replaced, not when items
            // are added or a series changes visibility. For example, three items of which one has
            // IsVisible true give true, and a null or empty collection gives false.
            ShowAny = ItemsSource != null && ItemsSource.Any(svm => svm.Series.IsVisible);
        }
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateVisibilityFromItems();
        }
        /// <summary>
        /// Adding or removing items rechecks only the count. For example, removing the last item
        /// collapses the control, and adding one back makes it visible again.
        /// </summary>
        private void UpdateVisibilityFromItems()
        {
            Visibility = ItemsSource == null || ItemsSource.Count == 0
                             ? Visibility.Collapsed
                             : Visibility.Visible;
        }
        /// <summary>
        /// Defaults to true; every change raises the IsExpandedChanged routed event so ancestors
        /// can react.
        /// </summary>
        public bool? IsExpanded
        {
            get { return (bool?)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsExpandedProperty =
                    DependencyProperty.Register("IsExpanded",
                                                typeof(bool?),
                                                typeof(SeriesSubList),
                                                new FrameworkPropertyMetadata(true, OnIsExpandedChanged));
        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SeriesSubList htv = d as SeriesSubList;
            htv.OnIsExpandedChanged(e);
        }
        protected virtual void OnIsExpandedChanged(DependencyPropertyChangedEventArgs e)
        {
            RaiseIsExpandedChangedEvent();
        }
        /// <summary>
        /// Read by ToggleSelectAll when the select button is clicked; its change callback does
        /// nothing, so setting the property alone leaves the list box selection unchanged.
        /// </summary>
        public bool? SelectAll
        {
            get { return (bool?)GetValue(SelectAllProperty); }
            set { SetValue(SelectAllProperty, value); }
        }
        public static readonly DependencyProperty SelectAllProperty =
            DependencyProperty.Register("SelectAll", typeof(bool?), typeof(SeriesSubList), new FrameworkPropertyMetadata(false, OnSelectAllChanged));
        private static void OnSelectAllChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SeriesSubList)d).OnSelectAllChanged(e);
        }
        protected virtual void OnSelectAllChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Defaults to true and is set only when ItemsSource is replaced; the ShowAnyCB check box
        /// is updated separately in the click handlers.
        /// </summary>
        public bool ShowAny
        {
            get { return (bool)GetValue(ShowAnyProperty); }
            set { SetValue(ShowAnyProperty, value); }
        }
        public static readonly DependencyProperty ShowAnyProperty =
            DependencyProperty.Register("ShowAny", typeof(bool), typeof(SeriesSubList), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Defaults to 100; it is not read anywhere in this code-behind.
        /// </summary>
        public double FullScaleHeight
        {
            get { return (double)GetValue(FullScaleHeightProperty); }
            set { SetValue(FullScaleHeightProperty, value); }
        }
        public static readonly DependencyProperty FullScaleHeightProperty =
            DependencyProperty.Register("FullScaleHeight", typeof(double), typeof(SeriesSubList), new FrameworkPropertyMetadata(100d));
        /// <summary>
        /// Content shown as the list's header; OnTextChanged replaces it whenever Text changes.
        /// </summary>
        public UIElement Header
        {
            get { return (UIElement)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header",
                                        typeof(UIElement),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata(null,
                                                                      OnHeaderChanged));
        /// <summary>
        /// The new header is read back from the property, which already holds the new value when
        /// the callback runs.
        /// </summary>
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htv = d as SeriesSubList;
            UIElement oldHeader = (UIElement)e.OldValue;
            UIElement newHeader = htv.Header;
            htv.OnHeaderChanged(oldHeader, newHeader);
        }
        protected virtual void OnHeaderChanged(UIElement oldHeader, UIElement newHeader)
        { }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The default is an empty string, so the callback and the header it builds only appear
        /// once Text is set to something else.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text",
                                        typeof(string),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata("",
                                                                      OnTextChanged)); 

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htv = d as SeriesSubList;
            string oldText = (string)e.OldValue;
            string newText = htv.Text;
            htv.OnTextChanged(oldText, newText);
        }
        /// <summary>
        /// Builds a fresh styled TextBlock for each new Text and replaces any Header set directly.
        /// FindResource throws if the SeriesHeaderTextStyle key cannot be found from this control.
        /// </summary>
        protected virtual void OnTextChanged(string oldText, string newText)
        {
            var tb = new TextBlock();
            tb.Text = newText;
            tb.Style = (Style)FindResource("SeriesHeaderTextStyle");
            Header = tb;
        }
        /// <summary>
        /// Defaults to an empty string; its change callback does nothing.
        /// </summary>
        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }
        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units",
                                        typeof(string),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata("",
                                                                      OnUnitsChanged));
        private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SeriesSubList)d).OnUnitsChanged(e);
        }
        protected virtual void OnUnitsChanged(DependencyPropertyChangedEventArgs e)
        { }
        #region ShowUnitsInHeader..................................................
        /// <summary>
        /// Defaults to false; its change callback does nothing.
        /// </summary>
        public bool? ShowUnitsInHeader
        {
            get { return (bool?)GetValue(ShowUnitsInHeaderProperty); }
            set { SetValue(ShowUnitsInHeaderProperty, value); }
        }
        public static readonly DependencyProperty ShowUnitsInHeaderProperty =
            DependencyProperty.Register("ShowUnitsInHeader",
                                        typeof(bool?),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata(false,
                                                                      OnShowUnitsInHeaderChanged));

        private static void OnShowUnitsInHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htv = d as SeriesSubList;
            bool? oldVal = (bool?)e.OldValue;
            bool? newVal = htv.ShowUnitsInHeader;
            htv.OnShowUnitsInHeaderChanged(oldVal, newVal);
        }
        protected virtual void OnShowUnitsInHeaderChanged(bool? oldShowUnitsInHeader, bool? newShowUnitsInHeader)
        {
        }
        #endregion ShowUnitsInHeader...............................................
        #endregion Public Properties...............................................
        #region Constructor........................................................
        public SeriesSubList()
        {
            InitializeComponent();
        }
        #endregion Constructor..................................................... 
        /// <summary>
        /// Clears the select button and the list box, then calls the selection handler directly.
        /// When nothing was selected, UnselectAll raises no SelectionChanged, so the direct call
        /// still writes every IsSelected flag to false and raises the routed event. With null
        /// arguments in all-or-none mode the selection is empty, so the handler takes the unselect
        /// branch.
        /// </summary>
        public void Unselect()
        {
            IsSelectedButton.IsChecked = false;
            TheListBox.UnselectAll();
            TheListBox_SelectionChanged(null, null);
        }

        private void UpdateSelectionFromSeries()
        {

            // The reverse of the selection handler: series flags drive the list box selection.
            // Each Add or Remove raises SelectionChanged, which writes the flags back from the
            // list box.
            // The flags are read up front so those write-backs do not alter what is applied.
            var flagged = TheListBox.Items.Cast<SeriesVM>().Where(svm => svm.Series.IsSelected).ToList();
            // Example: items A, B, C with A and C flagged and only B selected. The loop adds A,
            // removes B and adds C. After A is added the handler sees the selection {A, B} and
            // clears C's flag, but C is still added because the flags were captured in the list
            // beforehand.
            foreach (SeriesVM svm in TheListBox.Items.Cast<SeriesVM>())
            {
                if (flagged.Contains(svm) && !TheListBox.SelectedItems.Contains(svm))
                    TheListBox.SelectedItems.Add(svm);
                else if (!flagged.Contains(svm) && TheListBox.SelectedItems.Contains(svm))
                    TheListBox.SelectedItems.Remove(svm);
            }
        }
        /// <summary>
        /// Checked only when every item is selected; an empty list gives 0 == 0 and so counts as
        /// all selected.
        /// </summary>
        private void UpdateIsSelectedButton()
        {
            IsSelectedButton.IsChecked = TheListBox.Items.Count == TheListBox.SelectedItems.Count
                                             ? true
                                             : false;
        }
        #region Event Wireups......................................................
        /// <summary>
        /// Also called directly with null sender and args by Unselect, so e may be null.
        /// </summary>
        private void TheListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In all-or-none mode any selection that removes nothing grows to the whole list, and
            // any removal clears it. For example, clicking one of four items selects all four, and
            // deselecting one clears all four. SelectAll and UnselectAll raise SelectionChanged
            // again, so this handler re-enters before the outer call continues.
            if (IsAllOrNoneSelection == true)
            {
                if (TheListBox.SelectedItems.Count > 0 && (e == null || e.RemovedItems.Count == 0))
                    TheListBox.SelectAll();
                else
                    TheListBox.UnselectAll();
            }

            // Every item's flag is written from the final list box selection; null entries are
            // skipped.
            foreach (SeriesVM svm in TheListBox.Items.Cast<SeriesVM>())
            {
                if (svm != null)
                {
                    svm.Series.IsSelected = TheListBox.SelectedItems.Contains(svm);
                }
            }
            // The button state and the routed event come after the flags are written, so listeners
            // see updated IsSelected values.
            UpdateIsSelectedButton();
            RaiseSelectionChangedEvent();
        }
        /// <summary>
        /// After a path visibility check box is clicked, the list box selection is resynced from
        /// the series flags. ShowAnyCB is then checked if at least one series is visible.
        /// </summary>
        private void PathVisibilityCB_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectionFromSeries();
            ShowAnyCB.IsChecked = ItemsSource.Any(s => s.Series.IsVisible);
            RaiseVisibilityChangedEvent();
        }
        /// <summary>
        /// Shows or hides every series according to the clicked check box, then selects or clears
        /// the whole list. That triggers the selection handler, which sets every IsSelected flag to
        /// match.
        /// </summary>
        private void ShowAnyCB_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox cb))
                return;

            foreach (SeriesVM svm in TheListBox.Items.Cast<SeriesVM>())
            {
                svm.Series.IsVisible = cb.IsChecked == true;
            }
            if (ShowAnyCB.IsChecked == true)
                TheListBox.SelectAll();
            else
                TheListBox.UnselectAll();
            RaiseVisibilityChangedEvent();
        }
        private void IsSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleSelectAll();
        }
        /// <summary>
        /// Driven by the SelectAll property rather than the button's own check state.
        /// </summary>
        private void ToggleSelectAll()
        {
            if (SelectAll == true)
                TheListBox.SelectAll();
            else
                TheListBox.UnselectAll();
        }
        /// <summary>
        /// Releasing the right button over the select button always selects every item, whatever
        /// SelectAll holds.
        /// </summary>
        private void IsSelectedButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                TheListBox.SelectAll();
            }
        }
        #endregion Event Wireups.................................................  
        #region Routed Events......................................................
        #region SelectionChanged...................................................
        /// <summary>
        /// Bubbling event raised after every selection write-back, including ones started by
        /// Unselect and ShowAnyCB.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(SeriesSubList));
        protected RoutedEventArgs RaiseSelectionChangedEvent()
        {
            return RaiseSelectionChangedEvent(this);
        }
        /// <summary>
        /// Returns null for a null target; otherwise the raised args are returned so a caller can
        /// inspect them, for example for Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseSelectionChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs { RoutedEvent = SelectionChangedEvent };
            RoutedEventHelper.RaiseEvent(target, newArgs);
            return newArgs;
        }
        #endregion SelectionChanged............................................... 
        #region VisibilityChanged..................................................
        /// <summary>
        /// Bubbling event raised after a path visibility click or a ShowAnyCB click.
        /// </summary>
        public event RoutedEventHandler VisibilityChanged
        {
            add { AddHandler(VisibilityChangedEvent, value); }
            remove { RemoveHandler(VisibilityChangedEvent, value); }
        }
        public static readonly RoutedEvent VisibilityChangedEvent =
            EventManager.RegisterRoutedEvent("VisibilityChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(SeriesSubList));
        protected RoutedEventArgs RaiseVisibilityChangedEvent()
        {
            return RaiseVisibilityChangedEvent(this);
        }
        internal static RoutedEventArgs RaiseVisibilityChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs(VisibilityChangedEvent) { RoutedEvent = VisibilityChangedEvent };
            RoutedEventHelper.RaiseEvent(target, newArgs);
            return newArgs;
        }
        #endregion VisibilityChanged.............................................
        #region IsExpandedChanged..................................................
        /// <summary>
        /// Bubbling event raised on every IsExpanded change.
        /// </summary>
        public event RoutedEventHandler IsExpandedChanged
        {
            add { AddHandler(IsExpandedChangedEvent, value); }
            remove { RemoveHandler(IsExpandedChangedEvent, value); }
        }
        public static readonly RoutedEvent IsExpandedChangedEvent =
            EventManager.RegisterRoutedEvent("IsExpandedChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(SeriesSubList));
        protected RoutedEventArgs RaiseIsExpandedChangedEvent()
        {
            return RaiseIsExpandedChangedEvent(this);
        }
        internal static RoutedEventArgs RaiseIsExpandedChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs newArgs = new RoutedEventArgs(IsExpandedChangedEvent) { RoutedEvent = IsExpandedChangedEvent };
            RoutedEventHelper.RaiseEvent(target, newArgs);
            return newArgs;
        }
        #endregion IsExpandedChanged..............................................
        #endregion Routed Events...................................................

        /// <summary>
        /// Defaults to false; when true, TheListBox_SelectionChanged turns any selection into all
        /// or none. Its change callback does nothing, so switching the mode does not alter the
        /// current selection.
        /// </summary>
        public bool? IsAllOrNoneSelection
        {
            get { return (bool?)GetValue(IsAllOrNoneSelectionProperty); }
            set { SetValue(IsAllOrNoneSelectionProperty, value); }
        }
        public static readonly DependencyProperty IsAllOrNoneSelectionProperty =
            DependencyProperty.Register("IsAllOrNoneSelection",
                                        typeof(bool?),
                                        typeof(SeriesSubList),
                                        new FrameworkPropertyMetadata(false,
                                                                      OnIsAllOrNoneSelectionChanged));
        private static void OnIsAllOrNoneSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htv = d as SeriesSubList;
            bool? oldVal = (bool?)e.OldValue;
            bool? newVal = htv.IsAllOrNoneSelection;
            htv.OnIsAllOrNoneSelectionChanged(oldVal, newVal);
        }
        protected virtual void OnIsAllOrNoneSelectionChanged(bool? oldIsAllOrNoneSelection, bool? newIsAllOrNoneSelection)
        {
        }
    }
}
