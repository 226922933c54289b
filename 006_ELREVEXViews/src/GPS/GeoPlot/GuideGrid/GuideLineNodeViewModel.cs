/*
 * Wraps one guide line VO for the tree, exposing its id, name and tie flag, a change-notifying
 * selection flag and three commands. SelectCommand passes this node to the callback supplied by
 * the owner, which decides whether to select it or re-issue the current selection; Edit and Delete
 * hand the VO to shared application commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using Prism.Commands;
using System;

namespace ELREVEX.Views.GPS.GeoPlot.GuideGrid
{
    public class GuideLineNodeViewModel : ObservableObject
    {
        private bool _isSelected;

        public GuideLineNodeViewModel(GuideLineVO lineVo, Action<GuideLineNodeViewModel> selectLine)
        {
            LineVO = lineVo ?? throw new ArgumentNullException(nameof(lineVo));
            // Both arguments are required, so a missing callback fails at construction rather than
            // when SelectCommand runs.
            ArgumentNullException.ThrowIfNull(selectLine, nameof(selectLine));

            SelectCommand = new DelegateCommand(() => selectLine(this));
            EditCommand = new DelegateCommand(() => ViewCommands.ShowGuideLineDialogCommand.Execute(LineVO));
            DeleteCommand = new DelegateCommand(() => SurveyCommands.DeleteGuideLineCommand.Execute(LineVO));
        }

        public GuideLineVO LineVO { get; }
        public int LineId => LineVO.Id;
        public string LineName => LineVO.LineName;
        public bool IsTie => LineVO.IsTie;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public DelegateCommand SelectCommand { get; }
        public DelegateCommand EditCommand { get; }
        public DelegateCommand DeleteCommand { get; }
    }
}
