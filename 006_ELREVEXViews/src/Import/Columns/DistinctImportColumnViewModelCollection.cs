/*
 * Keeps a list of import column view models free of duplicates, and defines a serializable record
 * of saved column settings. InsertItem, which Add and Insert both go through, skips an item that
 * has a CSV header or property info when an equal one, by ImportColumnViewModelComparer, is
 * already present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Views.Import.Columns
{
    public class DistinctImportColumnViewModelCollection : ObservableCollection<ImportColumnViewModel>
    {
        public DistinctImportColumnViewModelCollection()
        {
        }
        /// <summary>
        /// The base class copies these items without calling InsertItem, so duplicates in the given
        /// sequence are kept; a null sequence throws ArgumentNullException.
        /// </summary>
        public DistinctImportColumnViewModelCollection(IEnumerable<ImportColumnViewModel> collection) : base(new List<ImportColumnViewModel>(collection ?? throw new ArgumentNullException(nameof(collection))))
        {
        }
        protected override void InsertItem(int index, ImportColumnViewModel item)
        {
            try
            {
                // A null item, or one with neither header nor property info, is not checked and is
                // always inserted.
                if ( item?.SourceCSVHeader != null || item?.VoPropertyInfo != null)
                {
                    if ( this.Contains ( item , new ImportColumnViewModelComparer() ) )
                        return;
                }
                base.InsertItem(index, item);
            }
            catch (Exception e)
            {
                // Any exception is only printed, so the caller never sees a failed insert.
                Console.WriteLine(e);
            }
        }
    }
    [Serializable]
    public class ImportColumnPreset
    { 
        public string TypeName { get; set; }
        public string PropertyName { get; set; }
        public string SlotIdString { get; set; }
        public string SourceColumnName { get; set; }
        public string FormatName{ get; set; }
        public string FormatString { get; set; }
        public string FormatConverterName { get; set; }

        public double Min { get; set; }
        public double Max { get; set; }
        public string[] NaNValues { get; set; }
    }
}
