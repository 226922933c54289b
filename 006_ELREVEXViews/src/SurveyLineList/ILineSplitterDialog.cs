/*
 * Dialog contract for the line splitter, whose LineSplitterViewModel may be null.
 */
namespace ELREVEX.Views.SurveyLineList;

public interface ILineSplitterDialog
{
    LineSplitterViewModel? ViewModel { get; set; }
    void InitializeComponent();
    void Show();
    bool? ShowDialog();
    void Close();
}
