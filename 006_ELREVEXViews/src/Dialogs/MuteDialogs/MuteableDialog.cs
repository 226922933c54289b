/*
 * Holds one settable flag that records whether a dialog is muted.
 */
namespace ELREVEX.Views.Dialogs.MuteDialogs
{
    public class MuteableDialog
    {
        public bool IsMuted { get; set; }
    }
}
