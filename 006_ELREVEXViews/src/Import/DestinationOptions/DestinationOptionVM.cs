using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Views.Import.ClassMaps;

namespace ELREVEX.Views.Import.DestinationOptions
{
    /// <summary>
    /// One kind of data an import can write (mag readings, GPS readings, guide lines), with the class
    /// maps of the records it is read into.
    /// </summary>
    public partial class DestinationOptionVM : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private DistinctClassMapViewModelCollection _classMapViewModelCollection = new();

        /// <summary>
        /// Whether this option's properties are offered for mapping: shows or hides each of its class maps.
        /// Class maps start visible, so an option starts shown.
        /// </summary>
        [ObservableProperty]
        private bool _showProperties = true;

        partial void OnShowPropertiesChanged(bool value)
        {
            foreach (var classMapViewModel in ClassMapViewModelCollection)
            {
                classMapViewModel.IsVisible = value;
            }
        }
    }
}
