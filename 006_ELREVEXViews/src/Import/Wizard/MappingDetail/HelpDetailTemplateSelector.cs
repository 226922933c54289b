/*
 * Picks a help template for a mapped property, checked in order: date and time types (nullable
 * unwrapped) get DateTimeHelpTemplate, the Zone property of GPSReadingVO_UTM gets
 * ZoneHelpTemplate, any other property of GPSReadingVO_NMEA gets the hemisphere help, and the rest
 * get EmptyHelpTemplate.
 */
using ELREVEX.Infrastructure.VO;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Import.Wizard.MappingDetail;

internal class HelpDetailTemplateSelector : DataTemplateSelector
{
    #region Properties

    public DataTemplate EmptyHelpTemplate { get; set; }

    public DataTemplate DateTimeHelpTemplate { get; set; }
    public DataTemplate ZoneHelpTemplate { get; set; }

    public DataTemplate ImportHemisphereHelpTemplate { get; set; }

    #endregion

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is PropInfoVM propInfoVM)
        {
            var propertyType = Nullable.GetUnderlyingType(propInfoVM.PropInfo.PropertyType)
                               ?? propInfoVM.PropInfo.PropertyType;

            if (propertyType is not null)
            {
                if ((propertyType == typeof(DateTime)) || (propertyType == typeof(DateOnly)) ||
                    (propertyType == typeof(TimeOnly)))
                {
                    return DateTimeHelpTemplate;
                }
            }

            // Both the name and the declaring type must match, so a Zone property on another type
            // gets no zone help.
            if ((propInfoVM.Name == nameof(GPSReadingVO_UTM.Zone)) &&
                (propInfoVM.PropInfo.DeclaringType == typeof(GPSReadingVO_UTM)))
            {
                return ZoneHelpTemplate;
            }

            // DeclaringType names the type that declares the property, so properties inherited
            // from a base class do not match.
            if (propInfoVM.PropInfo.DeclaringType == typeof(GPSReadingVO_NMEA))
            {
                return ImportHemisphereHelpTemplate;
            }

            return EmptyHelpTemplate;
        }

        return EmptyHelpTemplate;
    }
}
