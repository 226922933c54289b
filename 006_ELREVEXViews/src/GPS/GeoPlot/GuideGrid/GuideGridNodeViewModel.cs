/*
 * Holds one grid of the tree: its id, name, its lines wrapped as line nodes sorted by LineName,
 * and expanded, selected and visible flags that raise change notifications for the owning list
 * view model. The selection callback passed in is handed to every line node. Edit and Delete are
 * enabled only when a grid VO was given, so the Ungrouped node, built with null, can be neither
 * edited nor deleted; Delete also asks for Yes before executing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Views.GPS.GeoPlot.GuideGrid
{
    public class GuideGridNodeViewModel : ObservableObject
    {
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Visible by default, so a grid whose VO cannot be found stays shown.
        /// </summary>
        private bool _isVisible = true;

        public GuideGridNodeViewModel(int gridId, string name, IEnumerable<GuideLineVO> lines, GuideGridVO gridVo, System.Action<GuideLineNodeViewModel> selectLine)
        {
            GridId = gridId;
            Name = name;
            Lines = new ObservableCollection<GuideLineNodeViewModel>(lines
                .OrderBy(l => l.LineName)
                .Select(l => new GuideLineNodeViewModel(l, selectLine)));

            // Toggling goes through the setter, so the owner's PropertyChanged handler writes the
            // VOs and publishes the change.
            ToggleVisibilityCommand = new Prism.Commands.DelegateCommand(() => IsVisible = !IsVisible);
            EditCommand = new Prism.Commands.DelegateCommand(() => ViewCommands.ShowGuideGridDialogCommand.Execute(gridVo), () => gridVo != null);
            DeleteCommand = new Prism.Commands.DelegateCommand(() =>
            {
                // The message uses the name and line count at the time Delete runs, and only Yes
                // executes the delete command.
                if (System.Windows.MessageBox.Show($"Delete grid '{Name}' and its {LineCount} lines?", "Delete Guide Grid", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                    == System.Windows.MessageBoxResult.Yes)
                {
                    SurveyCommands.DeleteGuideGridCommand.Execute(gridVo);
                }
            }, () => gridVo != null);
        }

        public int GridId { get; }
        public string Name { get; }
        public ObservableCollection<GuideLineNodeViewModel> Lines { get; }
        public int LineCount => Lines.Count;

        public Prism.Commands.DelegateCommand ToggleVisibilityCommand { get; }
        public Prism.Commands.DelegateCommand EditCommand { get; }
        public Prism.Commands.DelegateCommand DeleteCommand { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
    }
}
