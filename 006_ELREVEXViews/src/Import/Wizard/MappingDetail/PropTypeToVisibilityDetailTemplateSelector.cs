/*
 * Chooses EnabledTemplate for a property whose type, nullable unwrapped, is double, int, bool,
 * DateTime, DateOnly or TimeOnly, and DisabledTemplate for any other type or for an item that is
 * not a PropInfoVM.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Import.Wizard.MappingDetail;

internal class PropTypeToVisibilityDetailTemplateSelector : DataTemplateSelector
{
    #region Properties

    public DataTemplate EnabledTemplate { get; set; }

    public DataTemplate DisabledTemplate { get; set; }

    #endregion

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is PropInfoVM propInfoVM)
        {
            var propertyType = Nullable.GetUnderlyingType(propInfoVM.PropInfo.PropertyType)
                               ?? propInfoVM.PropInfo.PropertyType;

            // These are the same types DetailTemplateSelector gives a non-empty template, so the
            // two selectors agree on which types have a detail template.
            if (propertyType is not null)
            {
                if ((propertyType == typeof(double)) || (propertyType == typeof(int)))
                {
                    return EnabledTemplate;
                }

                if (propertyType == typeof(bool))
                {
                    return EnabledTemplate;
                }

                if (propertyType == typeof(DateTime))
                {
                    return EnabledTemplate;
                }

                if (propertyType == typeof(DateOnly))
                {
                    return EnabledTemplate;
                }

                if (propertyType == typeof(TimeOnly))
                {
                    return EnabledTemplate;
                }
            }

            // A type such as string or decimal ends here.
            return DisabledTemplate;
        }

        return DisabledTemplate;
    }
}
