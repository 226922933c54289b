using ELREVEX.Infrastructure;

namespace ELREVEX.Model.Export;

/// <summary>
/// The signature for filters on MagStructures.
/// </summary>
/// <returns>True if stru should be filtered out.</returns>
public delegate bool MagStructureFilterDelegate(MagStructure stru);
