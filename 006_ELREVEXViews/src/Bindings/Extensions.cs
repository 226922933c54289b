/*
 * Helpers that read and copy WPF bindings. One GetValue reads the current source value behind an
 * existing BindingExpression by reflection. The other evaluates a property path on any object by
 * binding a shared hidden DependencyObject to it and reading the result. CloneBinding rebuilds a
 * Binding, MultiBinding or PriorityBinding with the same settings but a new source, recursing into
 * child bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace ELREVEX.Views.Bindings
{
	public static class Extensions
	{
		public static T? GetValue<T>(this BindingExpression expression)
		{
			// A null expression yields default(T), which is null for reference types.
			if(expression is null)
				return default(T);
			var src = expression.ResolvedSource;
			// ResolvedSource is dereferenced without a check, so an expression that has no resolved
			// source yet will throw here.
			var srcType = src.GetType();
			// The property is looked up by name on the runtime type of the source. If none is
			// found, prop is null and default is returned. The cast throws if the value is not a
			// T.
			var prop = srcType.GetProperty(expression.ResolvedSourcePropertyName);
			return (T?)prop?.GetValue(src);
		}

		public static object GetValue (object obj , string propertyPath)
		{
			var	binding		= new System.Windows.Data.Binding(propertyPath) {Mode = System.Windows.Data.BindingMode.OneTime, Source = obj};
			// A OneTime binding reads the path once, when it is set. Setting a new binding on
			// _dummy replaces the previous one, so each call reuses the same object.
			BindingOperations.SetBinding(_dummy, Dummy.ValueProperty, binding);
			return _dummy.GetValue(Dummy.ValueProperty);
		}
		
		/// <summary>
		/// Every copy gets the given source in place of the original one. Validation rules are
		/// added by reference, so the original and the copy share the same rule instances.
		/// </summary>
		public static BindingBase CloneBinding(this BindingBase bindingBase, object source)
		{
			if (bindingBase is Binding binding)
			{
				var result = new System.Windows.Data.Binding()
				{
					Source = source,
					AsyncState = binding.AsyncState,
					BindingGroupName = binding.BindingGroupName,
					BindsDirectlyToSource = binding.BindsDirectlyToSource,
					Converter = binding.Converter,
					ConverterCulture = binding.ConverterCulture,
					ConverterParameter = binding.ConverterParameter,
					FallbackValue = binding.FallbackValue,
					IsAsync = binding.IsAsync,
					Mode = binding.Mode,
					NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
					NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
					NotifyOnValidationError = binding.NotifyOnValidationError,
					Path = binding.Path,
					StringFormat = binding.StringFormat,
					TargetNullValue = binding.TargetNullValue,
					UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
					UpdateSourceTrigger = binding.UpdateSourceTrigger,
					ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
					ValidatesOnExceptions = binding.ValidatesOnExceptions,
					XPath = binding.XPath
				};
				foreach(var rule in binding.ValidationRules)
					result.ValidationRules.Add(rule);
				return result;
			}
			if (bindingBase is MultiBinding multiBinding)
			{
				var result = new MultiBinding
				{
					BindingGroupName = multiBinding.BindingGroupName,
					Converter = multiBinding.Converter,
					ConverterCulture = multiBinding.ConverterCulture,
					ConverterParameter = multiBinding.ConverterParameter,
					FallbackValue = multiBinding.FallbackValue,
					Mode = multiBinding.Mode,
					NotifyOnSourceUpdated = multiBinding.NotifyOnSourceUpdated,
					NotifyOnTargetUpdated = multiBinding.NotifyOnTargetUpdated,
					NotifyOnValidationError = multiBinding.NotifyOnValidationError,
					StringFormat = multiBinding.StringFormat,
					TargetNullValue = multiBinding.TargetNullValue,
					UpdateSourceExceptionFilter = multiBinding.UpdateSourceExceptionFilter,
					UpdateSourceTrigger= multiBinding.UpdateSourceTrigger,
					ValidatesOnDataErrors = multiBinding.ValidatesOnDataErrors,
					ValidatesOnExceptions = multiBinding.ValidatesOnExceptions

				};
				foreach (var rule in multiBinding.ValidationRules)
					result.ValidationRules.Add(rule);
				// Each child is cloned with the same source, so nested MultiBinding and
				// PriorityBinding children are copied all the way down.
				foreach(var item in multiBinding.Bindings)
					result.Bindings.Add(item.CloneBinding(source));

				return result;
			}
			else
			{
				if (bindingBase is PriorityBinding priorityBinding)
				{
					// Only these four settings are carried over from the original PriorityBinding.
					PriorityBinding result = new()
					{
						BindingGroupName = priorityBinding.BindingGroupName,
						FallbackValue = priorityBinding.FallbackValue,
						StringFormat = priorityBinding.StringFormat,
						TargetNullValue = priorityBinding.TargetNullValue,
					};
					foreach(var item in priorityBinding.Bindings)
						result.Bindings.Add(item.CloneBinding(source));
					return result;
				}

				// Any other BindingBase type cannot be copied.
				throw new System.NotSupportedException("Failed to clone binding");
			}
		}

		class Dummy : DependencyObject
		{
			public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(Dummy), new UIPropertyMetadata(null));
		}
		
		/// <summary>
		/// Shared target for the path-based GetValue. As a DependencyObject it is tied to the
		/// thread that created it, so calls must come from that thread.
		/// </summary>
		private static readonly Dummy _dummy = new Dummy();
	}
}
