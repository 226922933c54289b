/*
 * Picks the detail template for a mapped property by its type, unwrapping nullables first so int?
 * is treated as int. Double and int share NumberTemplate, while bool, DateTime, DateOnly and
 * TimeOnly each get their own, and every other type, or an item that is not a PropInfoVM, gets
 * EmptyFilterTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Import.Wizard.MappingDetail;

internal class DetailTemplateSelector : DataTemplateSelector
{
    #region Properties

    /// <summary>
    /// Templates are returned as assigned, so an unset property makes the selector return null for
    /// that type.
    /// </summary>
    public DataTemplate EmptyFilterTemplate { get; set; }

    public DataTemplate DateTimeFilterTemplate { get; set; }

    public DataTemplate DateOnlyFilterTemplate { get; set; }

    public DataTemplate TimeOnlyFilterTemplate { get; set; }

    public DataTemplate NumberTemplate { get; set; }

    public DataTemplate BoolTemplate { get; set; }

    #endregion

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is PropInfoVM propInfoVM)
        {
            var propertyType = Nullable.GetUnderlyingType(propInfoVM.PropInfo.PropertyType)
                               ?? propInfoVM.PropInfo.PropertyType;

            if (propertyType is not null)
            {
                // Types such as float, decimal and long are not matched and fall through to the
                // empty template.
                if ((propertyType == typeof(double)) || (propertyType == typeof(int)))
                {
                    return NumberTemplate;
                }

                if (propertyType == typeof(bool))
                {
                    return BoolTemplate;
                }

                if (propertyType == typeof(DateTime))
                {
                    return DateTimeFilterTemplate;
                }

                if (propertyType == typeof(DateOnly))
                {
                    return DateOnlyFilterTemplate;
                }

                if (propertyType == typeof(TimeOnly))
                {
                    return TimeOnlyFilterTemplate;
                }
            }

            return EmptyFilterTemplate;
        }

        return EmptyFilterTemplate;
    }
}
