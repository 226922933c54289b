/*
 * Shows guide lines as a tree: one node per grid from the IGuideLine model, sorted by name, plus a
 * synthetic Ungrouped node with id -1 for lines whose GridId matches no grid. Refresh rebuilds the
 * nodes, restores expansion, visibility and the selected line from before, and rewires
 * PropertyChanged handlers; it runs at construction and on each GuideLineLoadedEvent. A node's
 * IsVisible change flows through OnGridPropertyChanged into the grid and line VOs and out as a
 * GuideGridVisibilityChangedEvent, while incoming visibility events set node flags under the
 * _syncingVisibility guard. Selection keeps one line flagged and executes SelectGuideLineCommand
 * for it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Events.GuideLine;
using Prism.Commands;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ELREVEX.Views.GPS.GeoPlot.GuideGrid
{
    public class GuideGridListViewModel : ObservableObject
    {
        /// <summary>
        /// Static, so expansion survives Refresh and is shared by every instance of this view
        /// model; keyed by GridId, including -1 for Ungrouped. A grid with no entry starts
        /// collapsed.
        /// </summary>
        private static readonly Dictionary<int, bool> ExpandedStateByGridId = new Dictionary<int, bool>();

        private readonly IEventAggregator _eventAggregator;
        private readonly IGuideLine _guideLine;
        private GuideLineNodeViewModel _selectedLine;
        /// <summary>
        /// True while this view model copies visibility in from an event; both incoming visibility
        /// handlers return at once while it is set, which stops the node updates they make from
        /// looping back into them.
        /// </summary>
        private bool _syncingVisibility;
        /// <summary>
        /// Number of Ungrouped (-1) visibility events published by this view model and not yet
        /// received back by OnExternalGridVisibilityChanged.
        /// </summary>
        private int _pendingOwnUngroupedEvents;

        public GuideGridListViewModel(IGuideLine guideLine, IEventAggregator eventAggregator)
        {
            _guideLine = guideLine ?? throw new System.ArgumentNullException(nameof(guideLine));
            _eventAggregator = eventAggregator ?? throw new System.ArgumentNullException(nameof(eventAggregator));

            Grids = new ObservableCollection<GuideGridNodeViewModel>();

            ExpandAllCommand = new DelegateCommand(() => SetAllExpanded(true));
            CollapseAllCommand = new DelegateCommand(() => SetAllExpanded(false));
            ImportCommand = new DelegateCommand(() => ViewCommands.ShowGuideLineImportView.Execute(null));
            ExportSelectedCommand = new DelegateCommand(ExportSelected);
            ExportAllCommand = new DelegateCommand(ExportAll);

            // Runs before the subscriptions, so the first build happens without waiting for any
            // event.
            Refresh();

            _eventAggregator.GetEvent<GuideLinesVisibilityChangedEvent>().Subscribe(OnGuideLinesVisibilityChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<GuideGridVisibilityChangedEvent>().Subscribe(OnExternalGridVisibilityChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<GuideLineLoadedEvent>().Subscribe(OnGuideLineLoaded, ThreadOption.UIThread);
        }

        public ObservableCollection<GuideGridNodeViewModel> Grids { get; }

        public DelegateCommand ExpandAllCommand { get; }
        public DelegateCommand CollapseAllCommand { get; }
        public DelegateCommand ImportCommand { get; }
        public DelegateCommand ExportSelectedCommand { get; }
        public DelegateCommand ExportAllCommand { get; }

        public GuideLineNodeViewModel SelectedLine
        {
            get => _selectedLine;
            private set => SetProperty(ref _selectedLine, value);
        }

        public void Refresh()
        {
            // Old nodes keyed by GridId; RestoreState reads them to keep the Ungrouped node's
            // visibility across rebuilds.
            Dictionary<int, GuideGridNodeViewModel> previous = Grids.ToDictionary(g => g.GridId);
            GuideLineVO previousVo = SelectedLine?.LineVO;

            // A null collection from the model is treated as empty, giving an empty tree rather
            // than an exception.
            List<GuideLineVO> lines = (_guideLine.GuideLines?.ToList()) ?? new List<GuideLineVO>();
            List<GuideGridVO> grids = (_guideLine.Grids?.ToList()) ?? new List<GuideGridVO>();

            HashSet<int> gridIds = new HashSet<int>(grids.Select(g => g.Id));
            List<GuideGridNodeViewModel> nodes = new List<GuideGridNodeViewModel>();

            // Example: grids {1 "B", 3 "A"} with lines on GridId 1, 3 and 7 give nodes A, B, then
            // Ungrouped holding the GridId 7 line.
            foreach (GuideGridVO grid in grids.OrderBy(g => g.Name))
            {
                List<GuideLineVO> gridLines = lines.Where(l => l.GridId == grid.Id).ToList();
                GuideGridNodeViewModel node = new GuideGridNodeViewModel(grid.Id, grid.Name, gridLines, grid, SelectLineFromMenu);
                RestoreState(node, previous);
                nodes.Add(node);
            }

            // The synthetic node has id -1 and no grid VO, is placed after the named grids, and is
            // only built when at least one line is left over.
            List<GuideLineVO> unassigned = lines.Where(l => !gridIds.Contains(l.GridId)).ToList();
            if (unassigned.Any())
            {
                GuideGridNodeViewModel node = new GuideGridNodeViewModel(-1, "Ungrouped", unassigned, null, SelectLineFromMenu);
                RestoreState(node, previous);
                nodes.Add(node);
            }

            // The previous selection is found again by comparing VOs with ==; if that line is
            // gone, the selection becomes null.
            GuideLineNodeViewModel resetLine = nodes
                .SelectMany(g => g.Lines)
                .FirstOrDefault(l => previousVo != null && l.LineVO == previousVo);

            if (resetLine != null)
            {
                // Set before any handler is attached to the new nodes, so it neither reaches
                // SelectLine nor executes SelectGuideLineCommand.
                resetLine.IsSelected = true;
            }

            // The field is written directly and the notification raised unconditionally, since the
            // node instance is new even when it wraps the same VO.
            _selectedLine = resetLine;
            OnPropertyChanged(nameof(SelectedLine));

            // Detach from the old nodes before dropping them, so they can no longer drive
            // selection or publish visibility.
            foreach (GuideGridNodeViewModel gridNode in Grids)
            {
                gridNode.PropertyChanged -= OnGridPropertyChanged;
                foreach (GuideLineNodeViewModel line in gridNode.Lines)
                {
                    line.PropertyChanged -= OnLinePropertyChanged;
                }
            }

            Grids.Clear();

            foreach (GuideGridNodeViewModel node in nodes)
            {
                // Handlers go on only after RestoreState has set the flags, so restoring state
                // writes nothing back to the VOs and publishes nothing.
                node.PropertyChanged += OnGridPropertyChanged;
                foreach (GuideLineNodeViewModel line in node.Lines)
                {
                    line.PropertyChanged += OnLinePropertyChanged;
                }

                Grids.Add(node);
            }
        }

        public void SelectLine(GuideLineNodeViewModel line)
        {
            // Also ends the re-entrant call that OnLinePropertyChanged makes when line.IsSelected
            // is set below.
            if (line == SelectedLine)
            {
                return;
            }

            GuideLineNodeViewModel previous = SelectedLine;
            // SelectedLine is updated before any IsSelected flag changes, so that re-entrant call
            // hits the early return; clearing the old flag raises false, which the line handler
            // ignores.
            SelectedLine = line;

            if (previous != null)
            {
                previous.IsSelected = false;
            }

            // Passing null only clears the selection; no command is executed.
            if (line != null)
            {
                line.IsSelected = true;
                ViewCommands.SelectGuideLineCommand.Execute(line.LineVO);
            }
        }

        private void RestoreState(GuideGridNodeViewModel node, IReadOnlyDictionary<int, GuideGridNodeViewModel> previous)
        {
            // No stored entry, or a stored false, leaves the node collapsed.
            node.IsExpanded = ExpandedStateByGridId.TryGetValue(node.GridId, out bool wasExpanded) && wasExpanded;
            if (node.GridId == -1)
            {
                // The Ungrouped node has no VO, so it keeps the previous node's visibility, or on
                // its first build is visible only when every one of its line VOs is visible.
                node.IsVisible = previous.TryGetValue(node.GridId, out GuideGridNodeViewModel prev)
                    ? prev.IsVisible
                    : node.Lines.All(line => line.LineVO.IsVisible);
            }
            else
            {
                // Real grids take the flag from their VO; when none is found the node keeps its
                // default of visible.
                GuideGridVO gridVo = _guideLine.GetGuideGridVO(node.GridId);
                if (gridVo != null && gridVo != GuideGridVO.NullGrid)
                {
                    node.IsVisible = gridVo.IsVisible;
                }
            }
        }

        private void OnGridPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not GuideGridNodeViewModel gridNode)
            {
                return;
            }

            if (e.PropertyName == nameof(GuideGridNodeViewModel.IsExpanded))
            {
                // Stored by GridId so the next Refresh, or another instance, reopens the grid as
                // the user left it.
                ExpandedStateByGridId[gridNode.GridId] = gridNode.IsExpanded;
            }
            else if (e.PropertyName == nameof(GuideGridNodeViewModel.IsVisible))
            {
                ApplyGridVisibility(gridNode);
                // Reaches this view model's own OnExternalGridVisibilityChanged too. That call
                // does nothing while _syncingVisibility is set, for example during the two
                // handlers below, or when it is this view model's own Ungrouped event.
                if (gridNode.GridId == -1)
                {
                    _pendingOwnUngroupedEvents++;
                }

                _eventAggregator.GetEvent<GuideGridVisibilityChangedEvent>().Publish(new GuideGridVisibilityChangedEventArgs(gridNode.GridId, gridNode.IsVisible));
            }
        }

        private void OnLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not GuideLineNodeViewModel line)
            {
                return;
            }

            // Only a change to true selects; deselection is driven from SelectLine, which clears
            // the old flag itself.
            if (e.PropertyName == nameof(GuideLineNodeViewModel.IsSelected))
            {
                if (line.IsSelected)
                {
                    SelectLine(line);
                }
            }
        }

        private void ApplyGridVisibility(GuideGridNodeViewModel grid)
        {
            // Only a real grid VO stores the flag, but every line VO in the node receives it,
            // which is how the Ungrouped node hides or shows its lines.
            GuideGridVO gridVo = _guideLine.GetGuideGridVO(grid.GridId);
            if (gridVo != GuideGridVO.NullGrid)
            {
                gridVo.IsVisible = grid.IsVisible;
            }

            foreach (GuideLineNodeViewModel line in grid.Lines)
            {
                line.LineVO.IsVisible = grid.IsVisible;
            }
        }

        private void SetAllExpanded(bool isExpanded)
        {
            // Each assignment passes through OnGridPropertyChanged, so the static expansion map is
            // updated as well.
            foreach (GuideGridNodeViewModel gridNode in Grids)
            {
                gridNode.IsExpanded = isExpanded;
            }
        }

        private void ExportSelected()
        {
            // A selected grid exports all its lines; otherwise only its selected lines count.
            // Example: grid A selected with 3 lines and grid B with 1 of 4 lines selected give 4
            // lines, with Distinct dropping any VO listed twice.
            List<GuideLineVO> lines = Grids
                .SelectMany(g => g.IsSelected
                    ? g.Lines.Select(l => l.LineVO)
                    : g.Lines.Where(l => l.IsSelected).Select(l => l.LineVO))
                .Distinct()
                .ToList();

            // Nothing selected means no dialog is shown.
            if (lines.Count == 0)
            {
                return;
            }

            ViewCommands.ShowExportGuideLinesDialog.Execute(lines);
        }

        private void ExportAll()
        {
            // Reads the model directly, so lines are exported whether or not they appear in the
            // tree.
            List<GuideLineVO> lines = _guideLine.GuideLines?.ToList() ?? new List<GuideLineVO>();
            if (lines.Count == 0)
            {
                return;
            }

            ViewCommands.ShowExportGuideLinesDialog.Execute(lines);
        }

        /// <summary>
        /// The payload is not used; each node reloads its flag from its grid VO, and a null VO
        /// counts as visible. Nodes whose flag changes still run ApplyGridVisibility and publish
        /// through OnGridPropertyChanged.
        /// </summary>
        private void OnGuideLinesVisibilityChanged(bool obj)
        {
            if (_syncingVisibility)
            {
                return;
            }

            _syncingVisibility = true;
            try
            {
                foreach (GuideGridNodeViewModel grid in Grids)
                {
                    grid.IsVisible = _guideLine.GetGuideGridVO(grid.GridId)?.IsVisible ?? true;
                }

                SelectLine(SelectedLine);
            }
            finally
            {
                _syncingVisibility = false;
            }
        }

        private void OnExternalGridVisibilityChanged(GuideGridVisibilityChangedEventArgs obj)
        {
            // Consumes one echo of this instance's own Ungrouped publish, counted in
            // OnGridPropertyChanged, so it is not treated as an outside change.
            if (obj.GridId == -1 && _pendingOwnUngroupedEvents > 0)
            {
                _pendingOwnUngroupedEvents--;
                return;
            }

            if (_syncingVisibility)
            {
                return;
            }

            _syncingVisibility = true;
            try
            {
                // An Ungrouped event from another source makes every real grid visible and hides
                // the Ungrouped node, whatever obj.IsVisible holds.
                if (obj.GridId == -1)
                {
                    foreach (GuideGridNodeViewModel grid in Grids)
                    {
                        grid.IsVisible = grid.GridId != -1;
                    }
                }
                else
                {
                    // Any other id sets the flag on the matching node; an id with no node changes
                    // nothing.
                    foreach (GuideGridNodeViewModel grid in Grids)
                    {
                        if (grid.GridId == obj.GridId)
                        {
                            grid.IsVisible = obj.IsVisible;
                        }
                    }
                }

                SelectLine(SelectedLine);
            }
            finally
            {
                _syncingVisibility = false;
            }
        }

        private void SelectLineFromMenu(GuideLineNodeViewModel line)
        {
            // Choosing the line that is already selected would return early in SelectLine, so the
            // flag is re-set and the command executed here directly.
            if (line == SelectedLine)
            {
                line.IsSelected = true;
                ViewCommands.SelectGuideLineCommand.Execute(line.LineVO);
            }
            else
            {
                SelectLine(line);
            }
        }

        private void OnGuideLineLoaded(int count)
        {
            // The count is not used; any load rebuilds the whole tree.
            Refresh();
        }
    }
}
