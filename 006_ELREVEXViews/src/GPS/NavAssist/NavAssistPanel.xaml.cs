/*
 * WPF code-behind for a navigation-assist panel that lists guide lines in a combo box, lets the
 * user step through them, delete the selected one, and set depth and altitude thresholds. Setting
 * Model rebuilds the list through UpdateGuideLines. User-driven changes (the next/prev buttons or
 * the combo box) set UiIsSelectingGuideLine around a change to SelectedGuideLineIndex, so its
 * change handler executes SelectGuideLineCommand. SelectGuideLine is the programmatic path: it
 * returns while that flag is set and otherwise updates the index without running the command. The
 * flag therefore also stops the command's own selection from re-entering.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ELREVEX.Views.GPS.NavAssist;
public partial class NavAssistPanel : INavAssistView {
	public NavAssistPanel() => InitializeComponent();

	public void Initialize() {
		/*placeholder for interface*/
	}

	/// <summary>
	/// The setter rebuilds the combo items at once, and UpdateGuideLines reads Model.GuideLine, so
	/// the assigned model must be non-null.
	/// </summary>
	public INavAssistPresentationModel Model {
		get => (INavAssistPresentationModel) DataContext;
		set {
			DataContext = value;
			UpdateGuideLines();
		}
	}

	#region SelectedGuideLineIndex (dependency property)

	/// <summary>
	/// The default of -1 means nothing is selected; out-of-range values are not coerced here but
	/// wrapped in the change handler.
	/// </summary>
	public static readonly DependencyProperty SelectedGuideLineIndexProperty =
		DependencyProperty.Register("SelectedGuideLineIndex", typeof(int), typeof(NavAssistPanel),
		new FrameworkPropertyMetadata(-1 /*defaultValue*/, FrameworkPropertyMetadataOptions.None /*flags*/,
		OnSelectedGuideLineIndexChanged /*propertyChangedCallback*/));

	public int SelectedGuideLineIndex {
		get => (int)GetValue(SelectedGuideLineIndexProperty);
		set => SetValue(SelectedGuideLineIndexProperty, value);
	}

	private static void OnSelectedGuideLineIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
		((NavAssistPanel)d).OnSelectedGuideLineIndexChanged((int)e.OldValue, ((NavAssistPanel)d).SelectedGuideLineIndex);

	/// <summary>
	/// Wraps the index around the item list: with 5 items, 5 becomes 0 and -1 becomes 4. The
	/// reassignment re-enters this handler with the wrapped value, which then takes the else
	/// branch. With no items, the property keeps whatever value was set.
	/// </summary>
	protected virtual void OnSelectedGuideLineIndexChanged(int oldSelectedGuideLineIndex, int newSelectedGuideLineIndex) {
		if(SelectedGuideLineCB.Items.Count < 1) return;
		if(newSelectedGuideLineIndex < 0) {
			SelectedGuideLineIndex = SelectedGuideLineCB.Items.Count - 1;
		}
		else if(newSelectedGuideLineIndex > SelectedGuideLineCB.Items.Count - 1) {
			SelectedGuideLineIndex = 0;
		}
		else {
			// The command runs only for user-initiated changes; programmatic changes from
			// SelectGuideLine just sync the combo box.
			if(UiIsSelectingGuideLine) ViewCommands.SelectGuideLineCommand.Execute((SelectedGuideLineCB.Items[newSelectedGuideLineIndex] as GuideLineVM)?.GuideLine);
			SelectedGuideLineCB.SelectedIndex = SelectedGuideLineIndex;
		}
	}

	#endregion

	#region GuideLinesExist (dependency property)

	public static readonly DependencyProperty GuideLinesExistProperty =
		DependencyProperty.Register("GuideLinesExist", typeof(bool), typeof(NavAssistPanel),
		new FrameworkPropertyMetadata(false /*defaultValue*/, FrameworkPropertyMetadataOptions.None /*flags*/,
		OnGuideLinesExistChanged /*propertyChangedCallback*/));

	public bool GuideLinesExist {
		get => (bool)GetValue(GuideLinesExistProperty);
		set => SetValue(GuideLinesExistProperty, value);
	}

	private static void OnGuideLinesExistChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((NavAssistPanel)d).OnGuideLinesExistChanged((bool)e.OldValue, ((NavAssistPanel)d).GuideLinesExist);

	protected virtual void OnGuideLinesExistChanged(bool oldGuideLinesExist, bool newGuideLinesExist) { }

	#endregion

	public void UpdateGuideLines() {
		GuideLinesExist = Model.GuideLine.GuideLines.Count != 0;
		if(!GuideLinesExist) { SelectedGuideLineCB.ItemsSource = null; return; }
		// Join is an inner join, so a line whose GridId has no matching grid is left out of this
		// list. The sort key appends the grid and line ids after the names, so entries with equal
		// display names still get a stable order.
		var guideLinesVM = Model.GuideLine.GuideLines
			// add grid names to lines
			.Join(Model.GuideLine.Grids, line => line.GridId, grid => grid.Id, (line, grid) => new { line, grid })
			// order by grid name & line name
			.OrderBy(a => a.grid.Name + "/" + a.line.LineName + a.grid.Id + a.line.Id)
			// set display names
			.Select(a => new GuideLineVM(a.line) { DisplayName = a.grid.Name + "/" + a.line.LineName }).ToList();
		// Lines on the null grid are listed after all grid lines, also ordered by name and then
		// id.
		var nullGridGuideLinesVM = Model.GuideLine.GuideLines
			// filter out grid lines
			.Where(line => line.GridId == GuideGridVO.NullGrid.Id)
			// order by line name
			.OrderBy(line => GuideGridVO.NullGrid.Name + "/" + line.LineName + GuideGridVO.NullGrid.Id + line.Id)
			// set display names
			.Select(line => new GuideLineVM(line) { DisplayName = GuideGridVO.NullGrid.Name + "/" + line.LineName }).ToList();
		guideLinesVM.AddRange(nullGridGuideLinesVM);
		SelectedGuideLineCB.ItemsSource = guideLinesVM;
		// IndexOf(null) gives -1 when the model's selected line is not in the list, which clears
		// the combo box. Only the combo box is set here, not SelectedGuideLineIndex.
		int index = guideLinesVM.IndexOf(guideLinesVM.FirstOrDefault(l => l.GuideLine == Model.ViewSelectionModel.SelectedGuideLine));
		SelectedGuideLineCB.SelectedIndex = index;
	}

	/// <summary>
	/// Incrementing from the last item wraps to 0 in the change handler. The flag makes that
	/// handler run SelectGuideLineCommand.
	/// </summary>
	private void NextGuideLineButton_Click(object sender, RoutedEventArgs e) {
		UiIsSelectingGuideLine = true;
		SelectedGuideLineIndex++;
		UiIsSelectingGuideLine = false;
	}

	private void PrevGuideLineButton_Click(object sender, RoutedEventArgs e) {
		UiIsSelectingGuideLine = true;
		SelectedGuideLineIndex--;
		UiIsSelectingGuideLine = false;
	}

	private bool UiIsSelectingGuideLine;
	/// <summary>
	/// Ignores changes made by the panel itself, changes that already match the property, and a
	/// cleared selection (-1), so each user pick is forwarded once.
	/// </summary>
	private void SelectedGuideLineCB_OnSelected(object sender, RoutedEventArgs e) {
		if(UiIsSelectingGuideLine || SelectedGuideLineCB.SelectedIndex == SelectedGuideLineIndex || SelectedGuideLineCB.SelectedIndex == -1) return;
		UiIsSelectingGuideLine = true;
		SelectedGuideLineIndex = SelectedGuideLineCB.SelectedIndex;
		UiIsSelectingGuideLine = false;
	}

	private void DeleteGuideLineButton_Click(object sender, RoutedEventArgs e) {
		// Acts on the model's current selection rather than on the combo box item.
		SurveyCommands.DeleteGuideLineCommand.Execute(Model.ViewSelectionModel.SelectedGuideLine);
	}

	/// <summary>
	/// Matches by Id rather than by reference. This sets the index with the flag clear, so the
	/// change handler does not run SelectGuideLineCommand again.
	/// </summary>
	public void SelectGuideLine(GuideLineVO guideLine) {
		if(UiIsSelectingGuideLine) return;
		SetMaxCrossTrackError();
		if(guideLine == null) SelectedGuideLineCB.SelectedItem = null;
		else {
			int index = SelectedGuideLineCB.Items.IndexOf(SelectedGuideLineCB.Items.Cast<GuideLineVM>().FirstOrDefault(vm => vm.GuideLine.Id == guideLine.Id));
			if(index < 0) SelectedGuideLineCB.SelectedItem = null;
			else {
				SelectedGuideLineIndex = index;
				SelectedGuideLineCB.SelectedIndex = index;
			}
		}
	}

	private void SetMaxCrossTrackError() {
		// Scales the cross-track error bar from the model's current selection, not from the
		// argument passed to SelectGuideLine. Tie lines use the grid's TieSpacing and other lines
		// use LineSpacing. The null grid, a missing grid or no selected line falls back to 10.
		if(Model.ViewSelectionModel.SelectedGrid != GuideGridVO.NullGrid && Model.ViewSelectionModel.SelectedGrid != null && Model.ViewSelectionModel.SelectedGuideLine != null) CrossTrackErrorBar.MaxError = Model.ViewSelectionModel.SelectedGuideLine.IsTie ? Model.ViewSelectionModel.SelectedGrid.TieSpacing : Model.ViewSelectionModel.SelectedGrid.LineSpacing;
		else CrossTrackErrorBar.MaxError = 10d;
	}

	private void DepthPanel_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
		// The dialog opens prefilled from the view selection model, but confirmed values are
		// written to AppSettings.
		var dlg = new ThresholdDialog {
			DialogTitle = { Text = "Set Depth Thresholds" },
			GoodThresholdValue = Model.ViewSelectionModel.DepthGoodThreshold,
			BadThresholdValue = Model.ViewSelectionModel.DepthBadThreshold,
			WindowStartupLocation = WindowStartupLocation.CenterScreen
		};
		// ShowDialog returns a nullable bool, so only an explicit OK (true) saves the values;
		// cancel or close leaves the settings unchanged.
		if(dlg.ShowDialog() == true) {
			AppSettings.SensorThresholdDepthGood = dlg.GoodThresholdValue;
			AppSettings.SensorThresholdDepthBad = dlg.BadThresholdValue;
		}
	}

	/// <summary>
	/// Same flow as the depth dialog, using the altitude thresholds and their AppSettings entries.
	/// </summary>
	private void AltitudePanel_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
		var dlg = new ThresholdDialog {
			DialogTitle = { Text = "Set Altitude Thresholds" },
			GoodThresholdValue = Model.ViewSelectionModel.AltitudeGoodThreshold,
			BadThresholdValue = Model.ViewSelectionModel.AltitudeBadThreshold,
			WindowStartupLocation = WindowStartupLocation.CenterScreen
		};
		if(dlg.ShowDialog() == true) {
			AppSettings.SensorThresholdAltitudeGood = dlg.GoodThresholdValue;
			AppSettings.SensorThresholdAltitudeBad = dlg.BadThresholdValue;
		}
	}
}
