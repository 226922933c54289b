/*
 * Presents one MarkerVO as a list row: Label and MarkerID read straight from the wrapped object,
 * while the group ID, name and colour are copied into view-model fields at construction and can be
 * edited without touching the model. UpdateModel writes those fields back and reports the change
 * as a reversible before/after pair. The five commands route add, edit, delete, go-to and
 * highlight requests to dialogs and to shared survey and view commands.
 */
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Commands;

namespace ELREVEX.Views.MarkerList;

public class MarkerViewModel : BaseViewModel
{ 
    MarkerVO _markerVO;
    int _groupID;
    string _groupName;
    Color _groupColor;
    bool _isSelected;
    bool _isVisible;
    bool _isDeleted;

    public MarkerVO MarkerVO
    {
        get => _markerVO;
        set => SetValue(ref _markerVO, value);
    }

    public string Label => _markerVO.Label;
    public int MarkerID => _markerVO.MarkerNumber;
    
    public int GroupID
    {
        get => _groupID;
        set => SetValue(ref _groupID, value);
    }

    public string GroupName
    {
        get => _groupName;
        set => SetValue(ref _groupName, value);
    }

    public Color GroupColor
    {
        get => _groupColor;
        set => SetValue(ref _groupColor, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetValue(ref _isSelected, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => SetValue(ref _isVisible, value);
    }

    public bool IsDeleted
    {
        get => _isDeleted;
        set => SetValue(ref _isDeleted, value);
    }
    
    public DelegateCommand AddMarkerCommand { get; private set; }
    public DelegateCommand EditMarkerCommand { get; private set; }
    public DelegateCommand<string> DeleteMarkerCommand { get; private set; }
    public DelegateCommand GoToMarkerCommand { get; private set; }
    public DelegateCommand HighlightOnSurveyCommand { get; private set; }
    
    public MarkerViewModel(MarkerVO markerVO)
    {
        InitializeCommands();
        MarkerVO = markerVO;
        // Backing fields are written directly, so no per-field change notification fires; rows
        // start unselected and visible.
        InitializeVmFields(markerVO);
    }
    
    public void UpdateModel()
    {
        // The snapshot taken before writing and the one taken after become the before and after of
        // a reversible edit sent through UpdateMarkerCommand.
        var preMarkerVO = MarkerVO.Clone(_markerVO);
        _markerVO.GroupID = GroupID;
        _markerVO.GroupName = GroupName;
        _markerVO.GroupColor = GroupColor;

        var postMarkerVO = MarkerVO.Clone(_markerVO);

        SurveyCommands.UpdateMarkerCommand.Execute(new ReversibleEditCommandArgs<MarkerVO>(preMarkerVO, postMarkerVO));
    }

    public void UndeleteMarker()
    {
        IsDeleted = false;
        // Re-adds the same _markerVO reference after clearing the deleted flag.
        SurveyCommands.AddMarkerCommand.Execute(_markerVO);
    }
    
    void InitializeVmFields(MarkerVO markerVO)
    {
        _groupID = markerVO.GroupID;
        _groupColor = markerVO.GroupColor;
        _groupName = markerVO.GroupName;
        _isSelected = false;
        _isVisible = true;
        _markerVO = markerVO;
    }

    void InitializeCommands()
    {
        AddMarkerCommand = new DelegateCommand(addMarker);
        EditMarkerCommand = new DelegateCommand(editMarker);
        DeleteMarkerCommand = new DelegateCommand<string>(deleteMarker);
        GoToMarkerCommand = new DelegateCommand(gotoMarker);
        HighlightOnSurveyCommand = new DelegateCommand(highlight);
    }
    
    void addMarker()
    {
        // A new marker in this marker's group and at this marker's time is only passed to the
        // change dialog; nothing is added here.
        var newMarker = new MarkerVO();
        newMarker.SetGroup(_markerVO);
        newMarker.Time = _markerVO.Time;
        ViewCommands.ShowChangeMarkerDialogCommand.Execute(newMarker);
    }
    
    void editMarker()
    {
        // Markers carrying a Payload are edited through the payload's own view instead of the
        // generic dialog.
        if (MarkerVO.Payload == null)
        {
            ViewCommands.ShowChangeMarkerDialogCommand.Execute(MarkerVO);
        }
        else
        {
            MarkerVO.Payload?.ShowEditView();
        }
    }
    void deleteMarker(string requestConfirmation)
    {
        // Confirmation is asked only when the parameter converts to true; a null or false
        // parameter deletes at once, and any answer but Ok cancels.
        if (requestConfirmation?.ToBool() == true)
        {
            var result = User.Ask(Question.DeleteMarker);
            if (result != ModalMessageBox.Ok)
            {
                return;
            }
        }
        IsDeleted = true;
        SurveyCommands.DeleteMarkerCommand.Execute(_markerVO);
    }
    

    void gotoMarker()
    {
        // Unlike highlight, this asks for a selection around the marker rather than the marker
        // alone.
        ViewCommands.SelectAroundMarkerCommand.Execute(_markerVO);
    }
    
    void highlight()
    {
        ViewCommands.SelectMarkerCommand.Execute(_markerVO);
    }
}
