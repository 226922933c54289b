/*
 * Shows a status light and a caption whose brush and text can be assigned from any thread. Each
 * setter ignores an unchanged value and pushes the change to theLight or theText through the
 * control's Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for IndicatorLighted.xaml
    /// </summary>
    public partial class IndicatorLighted : UserControl
    {
        private Brush statusColor;
        private String statusText;

        public IndicatorLighted()
        {
            InitializeComponent();
        }

        public Brush StatusBrush
        {
            get
            {
                return statusColor;
            }
            set
            {
                // Brush does not overload !=, so this compares references. A new brush of the same
                // colour still repaints.
                if (statusColor != value)
                {
                    statusColor = value;
                    // Invoke is synchronous, so a background caller waits until the UI thread has
                    // run the fill assignment.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        theLight.Fill = statusColor;
                    }));
                }
            }
        }

        public String StatusText
        {
            get
            {
                return statusText;
            }
            set
            {
                if (statusText != value)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Unlike StatusBrush, the field is written inside the dispatched action,
                        // on the UI thread.
                        statusText = value;
                        theText.Text = value;
                    }));
                }
            }
        }
    }
}
