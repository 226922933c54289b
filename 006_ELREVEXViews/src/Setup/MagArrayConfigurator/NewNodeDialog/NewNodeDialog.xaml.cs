/*
 * Hosts the new-node window, whose DataContext is a NewNodeViewModel resolved from the Unity
 * container during initialization when none is set. The window closes itself when that view model
 * raises RequestClose.
 */
using Unity;
using System;
using System.ComponentModel;
using System.Windows;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.NewNodeDialog;

/// <summary>
/// Interaction logic for NewNodeDialog.xaml
/// </summary>
public partial class NewNodeDialog : Window
{
    private readonly IUnityContainer _container;
    public NewNodeViewModel? ViewModel
    {
        get
        {
            return this.DataContext as NewNodeViewModel;
        }
        set
        {
            this.DataContext = value;
        }
    }

    public NewNodeDialog(IUnityContainer container)
    {
        _container = container;
        this.InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // In the designer the container is not used, so no view model is resolved or wired.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        if (this.ViewModel == null)
        {
            this.ViewModel = _container.Resolve<NewNodeViewModel>();
        }

        // Only the view model present at this point is wired; a view model assigned later will not
        // close the window.
        this.ViewModel.RequestClose += this.ViewModel_RequestClose;
    }

    private void ViewModel_RequestClose(object? sender, EventArgs e)
    {
        this.Close();
    }
}
