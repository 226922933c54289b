/*
 * A help button that starts hidden and shows only while its HelpId dependency property holds a
 * non-empty string. Its two menu items pass that id to the edit-help and edit-help-source view
 * commands.
 */
namespace ELREVEX.Views.Help;

using System.Windows;
using System.Windows.Controls;
using Infrastructure.Commands;

/// <summary>
/// Interaction logic for HelpButton.xaml
/// </summary>
public partial class HelpButton : UserControl
{
    public HelpButton()
    {
        InitializeComponent();

        // The null default never raises the change callback, so the hidden starting state has to
        // be set here.
        Visibility = Visibility.Hidden;
    }

    public static readonly DependencyProperty HelpIdProperty = DependencyProperty.Register(
        @"HelpId", typeof(string), typeof(HelpButton),
        new FrameworkPropertyMetadata(null, OnHelpIdChanged));

    public string HelpId
    {
        get => (string)GetValue(HelpIdProperty);
        set => SetValue(HelpIdProperty, value);
    }

    static void OnHelpIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((HelpButton)d).OnHelpIdChanged(e);
    }

    /// <summary>
    /// Hidden rather than Collapsed, so the button keeps its layout space while invisible.
    /// </summary>
    protected virtual void OnHelpIdChanged(DependencyPropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(HelpId))
        {
            Visibility = Visibility.Hidden;
            return;
        }

        Visibility = Visibility.Visible;
    }

    void EditHelpMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        ViewCommands.EditHelp.Execute(HelpId);
    }

    void EditHelpSourceMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        ViewCommands.EditHelpSource.Execute(HelpId);
    }
}
