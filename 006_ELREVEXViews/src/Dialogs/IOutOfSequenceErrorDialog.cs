/*
 * Dialog reporting an out-of-sequence reading, holding the last and received reading times.
 */
using System;

namespace ELREVEX.Views.Dialogs
{
    internal interface IOutOfSequenceErrorDialog
    {
        DateTime LastReadingTime { get; set; }
        DateTime ReceivedReadingTime { get; set; }

        void Show();
    }
}
