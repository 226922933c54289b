/*
 * Wraps a reflected property for display in the import UI, together with a visibility flag, a
 * converter, format options, a filter and a help id. Assigning PropInfo through the generated
 * property runs OnPropInfoChanged, which fills Name from DeCamelCap of the property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CsvHelper.TypeConversion;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Views.Import.Filters;

namespace ELREVEX.Views.Import;

//Wrapper for PropInfo for exposing it via ViewModel
public partial class PropInfoVM : ObservableObject
{
	public static List<string> QualifierRequiredNames = new() { "ReadingTime", "Field", "SignalStrength" };

	/// <summary>
	/// User friendly name
	/// </summary>
	[ObservableProperty]
	private string _name;

	[ObservableProperty]
	private PropertyInfo _propInfo;

	public PropInfoVM()
	{
	}

	public PropInfoVM(PropertyInfo propInfo, int? slotId = null)
	{
		// Goes through the generated setter, so OnPropInfoChanged runs and Name is derived from
		// the property.
		PropInfo = propInfo;
		SlotId = slotId;
	}

	public PropInfoVM(PropertyInfo propInfo, string name)
	{
		// Sets the backing fields directly: OnPropInfoChanged does not run, the given name is
		// kept, and no change notifications are raised.
		_propInfo = propInfo;
		_name = name;
	}

	public int? SlotId { get; }

	[ObservableProperty]
	private bool _isVisible = true;

	public ITypeConverter Converter { get; set; }

	public ObservableCollection<FormatVM> FormatOptions { get; set; } = new();

	[ObservableProperty]
	private FilterVM _filter = new(false);

	[ObservableProperty]
	private string _helpId;

	partial void OnPropInfoChanged(PropertyInfo value)
	{
		var name = value.Name.DeCamelCap();
		if (QualifierRequiredNames.Contains(value.Name))
		{
			// Names listed in QualifierRequiredNames get the first three letters of the reflecting
			// type as a prefix. For example, ReadingTime on a type named Sensor becomes "Sen "
			// followed by DeCamelCap of ReadingTime.
			name = value.ReflectedType?.Name.Substring(0, 3) + " " + value.Name.DeCamelCap();
		}
		Name = name;
	}
}
