/*
 * Filter offering both discard behaviours, discard-reading selected, with Min 40000 and Max 60000.
 */
namespace ELREVEX.Views.Import.Filters
{
    public class DefaultMagFieldFilterVM : FilterVM
    {
        public DefaultMagFieldFilterVM() : base(false)
        {
            Min = 40000;
            Max = 60000;
        }
    }
}
