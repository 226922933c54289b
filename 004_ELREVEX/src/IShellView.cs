/*
 * Contract for a shell view that links back to its presenter.
 */
namespace ELREVEX
{
   public interface IShellView
   {
      IShellPresenter Presenter { get; set; }
      void ShowView();
   }
}
