/*
 * Exposes a printing flag as a WPF dependency property so it can be bound, and passes each change
 * of the flag to an instance hook that can be overridden.
 */
using ELREVEX.Infrastructure;
using System.Windows;

namespace ELREVEX.Model
{
    public class PrintStatus : DependencyObject, IPrintStatus
    {
        public static readonly DependencyProperty IsPrintingProperty =
            DependencyProperty.Register(nameof(IsPrinting), typeof(bool), typeof(PrintStatus), new
                FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsPrintingChanged));

        public bool IsPrinting
        {
            get { return (bool)GetValue(IsPrintingProperty); }
            set { SetValue(IsPrintingProperty, value); }
        }

        /// <summary>
        /// The static callback required by the registration casts the sender and forwards the
        /// change to the virtual instance method.
        /// </summary>
        private static void OnIsPrintingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var printStatus = (PrintStatus)d;
            printStatus.OnIsPrintingChanged(e);
        }

        protected virtual void OnIsPrintingChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
