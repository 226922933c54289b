using System;

namespace ELREVEX.Model.Annotations;

/// <summary>
/// Specify what is considered to be used implicitly when marked
/// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>
    /// Equals 1, the same value as Itself.
    /// </summary>
    Default = Itself,
    Itself = 1,

    /// <summary>Members of entity marked with attribute are considered used</summary>
    Members = 2,

    /// <summary> Entity marked with attribute and all its members considered used </summary>
    WithMembers = Itself | Members
}
