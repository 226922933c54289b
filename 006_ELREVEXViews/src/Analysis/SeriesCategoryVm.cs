/*
 * A view model for one named group of analysis series in a tree, with its own selection and
 * expansion flags; setting the group's selection pushes that value to every child series.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.Analysis;

public partial class SeriesCategoryVm(string? name, IEnumerable<AnalysisSeries> children, bool? isExpanded = false): ObservableValidator {
    [ObservableProperty] private string? _name = name;
    [ObservableProperty] private bool? _isSelected = false;
    [ObservableProperty] private bool? _isExpanded = isExpanded;
    /// <summary>
    /// The children are copied into a new collection, so later changes to the passed sequence do
    /// not reach it.
    /// </summary>
    [ObservableProperty] private ObservableCollection<AnalysisSeries> _children = [..children];

    partial void OnIsSelectedChanged(bool? value) {
        foreach (var child in Children) {
            // A null selection leaves each child's IsSelected unchanged.
            if (value is not null) { child.IsSelected = (bool)value; }
        }
    }
}
