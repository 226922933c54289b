/*
 * Turns a spring-return slider into an accumulating jog control. Value is the total of all earlier
 * drags plus the thumb's current offset from 0. On drag completion, mouse leave or mouse up, the
 * offset is banked into RetainedValue and the thumb snaps back to 0. A flag keeps that snap-back
 * from changing Value. Thumb moves also raise the bubbling ValueChanged routed event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for JogSlider.xaml
    /// </summary>
    public partial class JogSlider : UserControl
    {
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>),
            typeof(JogSlider));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(double), typeof(JogSlider),
            new FrameworkPropertyMetadata(0.0,
                OnValueChanged
            )
        );

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((JogSlider)d).OnValueChanged(e);

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Holds the total of offsets from earlier drags. Only DropThumb adds to it, and no code
        /// here resets it.
        /// </summary>
        private double RetainedValue;

        private bool IsReturningThumb { get; set; }

        public JogSlider()
        {
            InitializeComponent();

            IsReturningThumb = false;
        }

        private void DropThumb()
        {
            // Example: a drag to 3 gives Value 3. Releasing makes RetainedValue 3 and the thumb 0,
            // so Value stays 3. A next drag to -1 gives Value 2. If a second release event calls
            // this again, it adds 0, because the thumb is already at 0.
            RetainedValue += TheSlider.Value;

            IsReturningThumb = true; // Flag thumb is moving back to start (don't update Value)

            // Setting the slider raises its ValueChanged synchronously. That is why the flag must
            // be set before this line and cleared after it, or Value would drop back by the banked
            // amount.
            TheSlider.Value = 0; // back to centre

            IsReturningThumb = false;
        }

        private void JogSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            DropThumb();
        }

        private void JogSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            DropThumb();
        }

        private void JogSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            DropThumb();
        }

        private void JogSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsReturningThumb)
            {
                Value = TheSlider.Value + RetainedValue;

                RaiseValueChangedEvent(e);
            }
        }

        protected void RaiseValueChangedEvent(RoutedPropertyChangedEventArgs<double> e)
        {
            // The args carry the slider's own old and new positions, not the accumulated Value. In
            // the example above, a move from 0 to -1 reports those two numbers while Value is 2.
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(e.OldValue, e.NewValue);

            args.RoutedEvent = JogSlider.ValueChangedEvent;

            args.Source = this;

            RaiseEvent(args);
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
    }
}
