/*
 * Compares PropInfoVM items by their Name together with the reflected type and name of their
 * PropInfo, so two wrappers of the same property seen through the same type count as equal.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;

namespace ELREVEX.Views.Import.Properties;

internal class PropertyInfoViewModelComparer : IEqualityComparer<PropInfoVM>
{
    public bool Equals(PropInfoVM prop1, PropInfoVM prop2)
    {
        if (ReferenceEquals(prop1, prop2))
        {
            return true;
        }

        if (prop1 is null || prop2 is null)
        {
            return false;
        }

        return prop1.Name == prop2.Name && prop1.PropInfo.ReflectedType == prop2.PropInfo.ReflectedType && prop1.PropInfo.Name == prop2.PropInfo.Name;

    }
    
    /// <summary>
    /// Hashes the same three values that Equals compares, so equal items always get the same hash
    /// code; the null-conditional operators let a missing PropInfo hash as nulls.
    /// </summary>
    public int GetHashCode(PropInfoVM propInfoVm) => HashCode.Combine(propInfoVm.Name, propInfoVm.PropInfo?.ReflectedType, propInfoVm.PropInfo?.Name);
}
