/*
 * Code-behind for the preferences window. Model is stored as the window's DataContext. The Save
 * and Close buttons persist UserSettings.Default through SaveChanges, while Cancel closes without
 * saving. Close and Cancel both detach the Closing handler before closing, and committed edits in
 * the scale-factor grid set a change flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ELREVEX.Infrastructure.Annotations;
using Prism.Mvvm;
using ELREVEX.Model;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Properties;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Utils = ELREVEX.Infrastructure.Utils;
namespace ELREVEX.Views.Preferences
{
  /// <summary>
  /// Interaction logic for PreferencesDialogView.xaml
  /// </summary>
  public partial class PreferencesDialogView : Window, IPreferencesDialogView
  {
    /// <summary>
    /// Set when a scale-factor row edit is committed; nothing here resets it.
    /// </summary>
    private bool HaveScaleFactorsChanged;

    public PreferencesDialogView()
    {
      InitializeComponent();

      Closing += PreferencesDialogView_Closing;
    }

    #region IPreferencesDialogView implementation 

    public IPreferencesDialogPresentationModel Model
    {
      get
      {
        // The cast throws if DataContext holds anything other than an
        // IPreferencesDialogPresentationModel.
        return (IPreferencesDialogPresentationModel)this.DataContext;
      }
      set
      {
        this.DataContext = value;
      }
    }
    #endregion // IPreferencesDialogView implementation

    #region Event Handlers

    private void ResetScaleFactorsButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    private void PreferencesDialogView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    public void RefreshScaleFactors()
    {
    }

    private void ScaleFactorGrid_OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
    {
      // Cancelled row edits leave the flag unchanged.
      if (e.EditAction == DataGridEditAction.Commit)
      {
        HaveScaleFactorsChanged = true;
      }
    }

    private void ScaleFactorGrid_OnCurrentCellChanged(object sender, EventArgs e)
    {
    }

    private void Window_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    private void SaveChanges()
    {
      UserSettings.Default.Save();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      SaveChanges();
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
      // The Closing handler is removed so it does not run for this close; unlike Cancel, this
      // button saves first.
      Closing -= this.PreferencesDialogView_Closing;

      SaveChanges();

      Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      Closing -= this.PreferencesDialogView_Closing;

      Close();
    }
    #endregion
  }
}
