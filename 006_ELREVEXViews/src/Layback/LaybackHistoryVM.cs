using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Events;
using System.Linq;

namespace ELREVEX.Views.Layback;

public partial class LaybackHistoryVM : ObservableObject
   {
   private readonly ILaybackHistory _laybackHistory;
   private readonly IEventAggregator _eventAggregator;

   /// <summary>
   /// Initializes a new instance of the <see cref="LaybackHistoryVM"/> class.
   /// </summary>
   /// <param name="laybackHistory"></param>
   /// <param name="eventAggregator"></param>
   public LaybackHistoryVM (ILaybackHistory laybackHistory, IEventAggregator eventAggregator)
      {
      this._laybackHistory = laybackHistory;
      this._eventAggregator = eventAggregator;
      this.LoadFromLaybackHistory();
      }

   // The meat of the ViewModel --
   // - allow the user to edit the livehistory

   [ObservableProperty]
   private LaybackChangeVM? _selectedLaybackChange;

   /// <summary>
   /// Gets or sets the value changes which will be displayed on the grid for edit/save/review
   /// </summary>
   public ObservableCollection<LaybackChangeVM> LaybackChanges { get; set; } = new();

   /// <summary>Loads the Layback History from the BOB Layback History Model.
   /// The changes in layback are loaded into the LaybackChanges observable collection.
   /// The current layback value is inferred from the last layback change recorded.
   /// </summary>
   public void LoadFromLaybackHistory()
      {
      // Clearing first means a reload replaces the rows rather than appending duplicates of
      // entries already shown.
      this.LaybackChanges.Clear();

      // Changes are shown oldest first by ChangeTime, so the grid order does not depend on the
      // order the history stores them in.
      foreach (var lbc in this._laybackHistory.Changes.OrderBy(lbc => lbc.ChangeTime))
         {
         this.LaybackChanges.Add(new LaybackChangeVM(lbc));
         }
      }

   #region AddNewLaybackCommand
   /// <summary>Add a new Layback Change to the log.</summary>
   [RelayCommand]
   private void AddNewLayback ()
      {
      // A new entry starts from the latest distance and offset, so adding a row and saving without
      // edits records the current layback again at the present UTC time.
      var newVo = new LaybackChangeVO { ChangeTime = DateTime.UtcNow, Distance = this._laybackHistory.LastOrCurrent.Distance, Offset = this._laybackHistory.LastOrCurrent.Offset, Notes = string.Empty };
      // Marked dirty at once so that a save picks it up even if the user never edits it.
      this.LaybackChanges.Add(new LaybackChangeVM(newVo) { IsDirty = true });
      }
   #endregion

   #region ApplyLaybackHistoryChangesCommand

   /// <summary>When selected, changes to the layback can be made.  When saved, these save the layback history changes and
   /// also apply the changes into the calcs.
   /// </summary>
   /// <seealso cref="LaybackHistoryVM.SaveLaybackHistoryChanges"/>
   /// <seealso cref="LaybackHistoryVM.LaybackChanges"/>
   [RelayCommand]
   private void ApplyLaybackHistoryChanges ()
      {
      // Saving runs first, so the check below sees the saved state and a recalculation always
      // works from the stored history.
      this.SaveLaybackHistoryChanges();

      // All un-recalculated layback changes have been recalculated and applied
      if (this.LaybackChanges.All(lbc => lbc.IsApplied && !lbc.IsDirty))
         {
         User.ShowMessageBox("All Laybacks have been applied, no recalculation required", "All Laybacks Already Applied");
         return;
         }

      //  >= 1 Layback changes are not applied, so we need to recalc the profile.

      ViewCommands.LaybackRecalcWithProgress.Execute(null);
      }
   #endregion

   #region Save Layback History Changes Command

   /// <summary>No changes can be made to the layback history unless they are saved.
   /// </summary>
   [RelayCommand]
   private void SaveLaybackHistoryChanges ()
      {
      // This query is deferred and is evaluated as the loop runs over it.
      var modifiedChanges = this.LaybackChanges.Where(lbc => lbc.IsDirty);

      foreach (var change in modifiedChanges)
         {
         // A row with no Created value has never been stored, so it is added even when it is also
         // flagged deleted.
         if (!change.LaybackChangeVO.Created.HasValue)
            {
            change.AddToHistory();
            }
         else if (change.IsDeleted)
            {
            change.DeleteFromHistory();
            }
         else
            {
            change.UpdateInHistory();
            }
         }
      }
   #endregion
   }
