using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Views.Shared.Icons;

namespace ELREVEX.Views
{
    /// <summary>
    /// Visual element for the Mag link avatar.
    /// </summary>
    public partial class MagLinkAvatar : UserControl
    {
        /// <summary>
        /// Identifies the ShowConnectionName dependency property
        /// </summary>
        public static readonly DependencyProperty ShowConnectionNameProperty = DependencyProperty.Register(
            nameof(ShowConnectionName), typeof(bool), typeof(MagLinkAvatar), new FrameworkPropertyMetadata(true, OnShowConnectionNameChanged));

        /// <summary>
        /// Unlike the GPS avatar, the default here is true, so the connection name shows until a
        /// binding or setter turns it off.
        /// </summary>
        static void OnShowConnectionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagLinkAvatar) d).OnShowConnectionNameChanged(e);
        }
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ShowConnectionName property.
        /// </summary>
        protected virtual void OnShowConnectionNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Allows the user to toggle between the manufacturer's synonyms and the connection name (i.e. COM3)
        /// </summary>
        public bool ShowConnectionName
        {
            get => (bool) GetValue(ShowConnectionNameProperty);
            set => SetValue(ShowConnectionNameProperty, value);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MagLinkAvatar()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Replaces the current Mag Icon with the specified icon.
        /// </summary>
        /// <param name="newMagIcon"></param>
        public void SetMagIcon(UIElement newMagIcon)
        {
            // FindName looks the element up in the control's namescope, so it finds the XAML icon
            // only while that icon is still registered under "MagIcon".
            var xamlMagIcon = MagTitleGrid.FindName("MagIcon") as UIElement;
            // After an earlier swap the XAML icon is no longer a child, so the Contains check
            // keeps a second call from trying to remove it again.
            if (xamlMagIcon != null && MagTitleGrid.Children.Contains(xamlMagIcon))
            {
                MagTitleGrid.Children.Remove(xamlMagIcon);
            }

            // Any icon added by an earlier call is never removed, so repeated calls stack icons in
            // MagTitleGrid. A null argument throws from Children.Add.
            MagTitleGrid.Children.Add(newMagIcon);
        }

        /// <summary>
        /// The XAML wires Click to this handler, so it must keep existing even though it does
        /// nothing.
        /// </summary>
        private void CheckboxMagConnectionState_OnClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Referenced by MouseLeftButtonUp in the XAML; removing it breaks XAML compilation.
        /// </summary>
        private void LayoutRoot_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

    }
}
