/*
 * Hosts the filter and adjustments step of the import. It loads its XAML, sets the earliest date
 * the picker offers, and subscribes to property changes when a view model is assigned through
 * ViewModel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.ExtensionMethods;
using Unity;

namespace ELREVEX.Views.Import;

/// <summary>
/// Interaction logic for FilterAndAdjustmentsPage.xaml
/// </summary>
public partial class FilterAndAdjustmentsPage : UserControl
{
	private readonly IUnityContainer _container;

	public UniversalImportViewModel ViewModel
	{
		get => DataContext as UniversalImportViewModel;
		set
		{
			DataContext = value;
			// Reads the value back through the getter, so it must be a UniversalImportViewModel;
			// assigning the same instance twice subscribes the handler twice.
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}
	}

	public FilterAndAdjustmentsPage()
	{
		InitializeComponent();
		// The picker offers no dates before 1 January 1900.
		DatePicker.DisplayDateStart = new DateTime(1900, 1, 1);
	}

	public FilterAndAdjustmentsPage(IUnityContainer container) : this()
	{
		_container = container;
	}

	private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
	}
}
