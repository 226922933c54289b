/*
 * Contract pairing a shell view with the survey it shows.
 */
using ELREVEX.Model;

namespace ELREVEX
{
   public interface IShellPresenter
   {
      ISurvey Survey { get; set; }
      IShellView View { get; set; }
   }
}
