/*
 * Code-behind for the main window. It forwards activation changes to the presenter and asks before
 * exiting unless shutdown is explicit, saving settings whenever the close goes ahead. It keeps the
 * plot and log rows in a remembered ratio as the log panel expands and collapses, and maps Ctrl+Z
 * and Ctrl+Y to undo and redo.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using System.Windows.Media.Animation;
using ELREVEX.Model;
using ELREVEX.Properties;
using ELREVEX.Infrastructure.Events;
using Prism.Events;

namespace ELREVEX
{
   /// <summary>
   /// Interaction logic for Shell.xaml
   /// </summary>
   public partial class Shell
   {
      public Shell()
      {
         this.InitializeComponent();
         this.Closing += Shell_Closing;
         this.Closed += Shell_Closed;
         this.Activated += Shell_Activated;
         this.Deactivated += Shell_Deactivated;
      }

      /// <summary>
      /// The presenter is stored as the DataContext, so XAML bindings see it. It is null until
      /// ShellPresenter's constructor assigns it, hence the null checks in the activation handlers.
      /// </summary>
      public ShellPresenter Presenter
      {
         get { return (ShellPresenter)this.DataContext; }
         set { this.DataContext = value;}
      }

      void Shell_Deactivated(object sender, EventArgs e)
      {
         if (Presenter != null)
         {
            Presenter.RaiseShellActivatedEvent(false);
         }
      }

      void Shell_Activated(object sender, EventArgs e)
      {
         if (Presenter != null)
         {
            Presenter.RaiseShellActivatedEvent(true);
         }
      }

      private void Shell_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
         {
            Utils.SaveAppSettings();
         }
         else
         {
            var result = MessageBox.Show("Are you sure you want to exit BOB?", "Exiting Application", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
               e.Cancel = true;
            }
            else
            {
               Utils.SaveAppSettings();
            }
         }
      }

      /// <summary>
      /// Ends the application explicitly, because the shutdown mode may be OnExplicitShutdown.
      /// </summary>
      void Shell_Closed(object sender, System.EventArgs e)
      {
         Application.Current.Shutdown();
      }

      /// <summary>
      /// Each height is clamped to at least 25 so that a tiny row cannot give a zero or huge ratio.
      /// Plot 500 and log 200 give 2.5; plot 500 and log 10 give 500/25 = 20.
      /// </summary>
      private void LogSection_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         if (TermLogExpander.IsExpanded)
         {
            double plotRatio = Math.Max(25, PlotRow.ActualHeight);
            double logRatio = Math.Max(25, LogTableRow.ActualHeight);
            PanelRatio = plotRatio / logRatio;
         }
      }

      private void TermLogExpander_Expanded(object sender, RoutedEventArgs e)
      {
         LogTableRow.Height = new GridLength(1, GridUnitType.Star);
         PlotLogSplitter.IsEnabled = true;
         PlotLogSplitter.Visibility = Visibility.Visible;

         // Restores the remembered star ratio, so plot and log share the space PanelRatio:1.
         PlotRow.Height = new GridLength(PanelRatio, GridUnitType.Star);
         LogTableRow.Height = new GridLength(1, GridUnitType.Star);
      }

      private void TermLogExpander_Collapsed(object sender, RoutedEventArgs e)
      {
         PlotLogSplitter.IsEnabled = false;
         PlotLogSplitter.Visibility = Visibility.Collapsed;

         PlotRow.Height = new GridLength(PanelRatio, GridUnitType.Star);
         // Auto shrinks the log row to the expander header, while the star-sized plot row takes
         // the rest.
         LogTableRow.Height = new GridLength(1, GridUnitType.Auto);
      }

      private void RootPanel_OnKeyUp(object sender, KeyEventArgs e)
      {
         // Requires Control alone, so Ctrl+Shift+Z does nothing. The handler fires on key release.
         if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
         {
            switch (e.Key)
            {
               case Key.Z:
                  SurveyCommands.UndoLastCommand.Execute(CommandScopes.All);
                  break;
               case Key.Y:
                  SurveyCommands.RedoLastCommand.Execute(CommandScopes.All);
                  break;
            }
         }
      }

      /// <summary>
      /// The starting ratio, used until the first resize while the log is expanded.
      /// </summary>
      protected double PanelRatio = 1.618;
   }
}
