/*
 * Treats two import columns as equal when the source header name, header record index and target
 * VO property all match; two missing headers count as matching.
 */
using System.Collections.Generic;

namespace ELREVEX.Views.Import.Columns
{
  internal class ImportColumnViewModelComparer : IEqualityComparer<ImportColumnViewModel>
  {
    public bool Equals(ImportColumnViewModel? icvm1, ImportColumnViewModel? icvm2)
    {
      if (ReferenceEquals(icvm1, icvm2))
      {
        return true;
      }
      if (icvm1 is null || icvm2 is null)
      {
        return false;
      }
      return    icvm1.SourceCSVHeader?.Name == icvm2.SourceCSVHeader?.Name
             && icvm1.SourceCSVHeader?.RecordIndex == icvm2.SourceCSVHeader?.RecordIndex
             && icvm1.VoPropertyInfo == icvm2.VoPropertyInfo;
    }

    public int GetHashCode(ImportColumnViewModel icvm1)
    {
      // Hashes the same three values, so columns that compare equal hash alike.
      return System.HashCode.Combine(icvm1.SourceCSVHeader?.Name, icvm1.SourceCSVHeader?.RecordIndex, icvm1.VoPropertyInfo);
    }
  }
}
