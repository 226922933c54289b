/*
 * Keeps the in-memory list of layback changes for the current survey in step with LaybackStorage,
 * and publishes a LaybackChangeDataEvent after each load, add, restore, edit and delete so
 * listeners can refresh. Load replaces the list from storage, while Add, Edit and Delete write to
 * storage and adjust the list through InsertChange, which re-sorts after each insert. Add and Edit
 * constrain change times to the span of the magnetometer readings, so both expect Mag to hold
 * readings. Applied timestamps are compared against Created, Modified and Deleted to tell whether
 * computed positions reflect every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Prism.Events;
using Unity;
using ELREVEX.DataAccess.EFCore;
using ELREVEX.DataAccess.Storages;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Annotations;

namespace ELREVEX.Model
{
    public class LaybackHistory : ILaybackHistory
    {
        private LaybackChangeComparer lbComparer = new LaybackChangeComparer();
        protected IEventAggregator EventAggregator;

        public IUnityContainer Container { get; }
        public IMag Mag { get; } //: Injected from Container
        public IMarker Marker { get; } //: Injected from Container
        public IMarkerGroup MarkerGroup { get; } //: Injected from Container

        public LaybackHistory(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IMarker marker, IMarkerGroup markerGroup)
        {
            this.Container = container;
            this.Mag = mag;
            this.Marker = marker;
            this.MarkerGroup = markerGroup;

            EventAggregator = eventAggregator;
            Changes = new List<LaybackChangeVO>();
            // The layback registered under the name "Main" supplies the cable length and offset
            // for Current, and for LastOrCurrent when the list is empty.
            MainLayback = Container.Resolve<ILayback>("Main");

            EventAggregator
                .GetEvent<ReloadSurveyEvent>()
                .Subscribe(
                    OnReloadSurvey,
                    ThreadOption.UIThread);
        }

        private void OnReloadSurvey(ReloadSurveyEventArgs reloadArgs)
        {
            // Only the before-load notification clears the list, so changes from the previous
            // survey are gone before the new ones are read.
            if (reloadArgs.IsBeforeLoad)
            {
                Changes.Clear();
            }
        }
        
        public ILayback MainLayback { get; private set; }
        public List<LaybackChangeVO> Changes { get; private set; }

        /// <summary>
        /// With no changes this yields a change stamped SQLMinDate carrying the main layback's
        /// present values, so callers get a non-null value; otherwise it is the last entry in
        /// comparer order.
        /// </summary>
        public LaybackChangeVO LastOrCurrent => IsEmpty ? new LaybackChangeVO(Utils.SQLMinDate, MainLayback.CableLength, MainLayback.Offset) : Changes.LastOrDefault();
        public LaybackChangeVO Current => new LaybackChangeVO(DateTime.Now, MainLayback.CableLength, MainLayback.Offset);

        public bool IsEmpty => Changes.Count == 0;

        public bool IsApplied
        {
            get
            {
                if (Mag.MagReadings.Count == 0)
                {
                    return true; // Nothing done since there is nothing to do with
                }

                // At least one live change: applied only if every deleted change in storage was
                // applied on or after its deletion, and every listed change on or after its
                // creation, modification and deletion. An empty list, or one holding only deleted
                // entries, gives false.
                if (Changes.Count(lbc => lbc.Deleted == null) > 0)
                {   // Current is either new, edited or restored
                    return LaybackStorage.ReadDeletedLaybackChanges().All(layback => layback.Applied.IsOnOrAfter(layback.Deleted))
                           && Changes.All(layback => layback.Applied.IsOnOrAfter(layback.Created) 
                                                     && layback.Applied.IsOnOrAfter(layback.Modified) 
                                                     && layback.Applied.IsOnOrAfter(layback.Deleted));
                }

                return false;
            }
        }

        // Read LaybackChanges from DB
        public ILaybackHistory Load()
        {
            // The whole list is replaced rather than merged, and a Load event with no change is
            // published so listeners rebuild from scratch.
            Changes = LaybackStorage.ReadLaybackChanges();
            // Changes should be in change time order already thanks to db

            EventAggregator.GetEvent<LaybackChangeDataEvent>().Publish(
                new LaybackChangeDataEventArgs(null, DataAction.Load));

            return this;
        }

        // Set to now to force new date
        public void SetApplied()
        {
            // One timestamp goes to every change in memory and in storage, so all of them compare
            // against the same Applied time in IsApplied.
            var now = DateTime.UtcNow;
            
            foreach (var lbc in Changes)
            {
                lbc.Applied = now;
            }

            LaybackStorage.SetApplied(now);
        }

        /// <summary>
        /// Used with a caller-owned context; Created and Applied get the same moment, and neither
        /// Changes nor any event is touched.
        /// </summary>
        public static bool AddLaybackChangeFromImport(LaybackChangeVO newLbc, BOBDbContext context)
        {
            newLbc.Created = DateTime.UtcNow;
            newLbc.Applied = newLbc.Created;
            return LaybackStorage.CreateLaybackChange(ref newLbc, context);
        }

        public bool Add(LaybackChangeVO newLbc)
        {
            if (newLbc == null)
            {
                return false;
            }

            // Check if the id passed exists
            var existingLbc = Changes.FirstOrDefault(eLbc => eLbc.Id == newLbc.Id);

            if (existingLbc != null)
            {
                return false;
            }
            
            // Check if the id passed exists in deleted laybacks
            var deleted = LaybackStorage.ReadDeletedLaybackChanges().FirstOrDefault(deleted => deleted.Id == newLbc.Id);

            // A matching deleted change is restored from its stored copy; the fields of newLbc are
            // not used, and true is returned whatever the storage update reports.
            if (deleted != null)
            {
                RestoreDeleted(deleted);
                return true;
            }

            // A change timed after the last reading affects no existing position, so it is stamped
            // created and applied at once.
            if (newLbc.ChangeTime > Mag.MagReadings.LastReading.ReadingTime)
            {
                newLbc.Created = DateTime.UtcNow;
                newLbc.Applied = newLbc.Created;
            }

            // A change timed ten minutes before the first reading is moved to that reading's time;
            // one after the last reading moves to the last.
            newLbc.ChangeTime = newLbc.ChangeTime.ConstrainTo(Mag.MagReadings.FirstReading.ReadingTime, Mag.MagReadings.LastReading.ReadingTime);

            // Passed by ref, so the list and the event receive whatever instance storage leaves in
            // newLbc; nothing is listed or published when storage reports failure.
            if (LaybackStorage.CreateLaybackChange(ref newLbc))
            {
                InsertChange(newLbc);

                EventAggregator.GetEvent<LaybackChangeDataEvent>().Publish(
                    new LaybackChangeDataEventArgs(newLbc, DataAction.Add));

                return true;
            }

            return false;
        }


        private void RestoreDeleted(LaybackChangeVO existingLbc)
        {
            existingLbc.Deleted = null;
            // setModifiedTimestamp false keeps the stored Modified time; clearing Deleted is what brings the
            // change back into the live list.
            LaybackStorage.UpdateLaybackChange(existingLbc, setModifiedTimestamp: false);
            InsertChange(existingLbc);

            EventAggregator.GetEvent<LaybackChangeDataEvent>().Publish(
                new LaybackChangeDataEventArgs(existingLbc, DataAction.Add));
        }

        public bool Edit(LaybackChangeVO laybackChangeVO)
        {
            laybackChangeVO.Modified = DateTime.UtcNow;
            
            var oldLbc = Changes.FirstOrDefault(lbc => lbc.Id == laybackChangeVO.Id);
            
            laybackChangeVO.ChangeTime = laybackChangeVO.ChangeTime.ConstrainTo(Mag.MagReadings.FirstReading.ReadingTime, Mag.MagReadings.LastReading.ReadingTime);
            
            // Re-inserting re-sorts the list for a changed ChangeTime, whether a different
            // instance is passed or the same instance was edited in place.
            if (oldLbc != null)
            {
                Changes.Remove(oldLbc);
                InsertChange(laybackChangeVO);
            }


            // A change not found in the list is still written to storage and announced.
            var result = LaybackStorage.UpdateLaybackChange(laybackChangeVO, setModifiedTimestamp: false);
            
            EventAggregator.GetEvent<LaybackChangeDataEvent>().Publish(
                new LaybackChangeDataEventArgs(laybackChangeVO, DataAction.Edit));
            return result;
        }

        private void InsertChange(LaybackChangeVO lbChange)
        {
            Changes.Add(lbChange);
            Changes.Sort(lbComparer);
        }

        public bool Delete(LaybackChangeVO laybackChangeVO)
        {
            if (laybackChangeVO == null)
            {
                return false;
            }

            // The list entry is removed and the event published whatever storage returns; only the
            // storage result is passed back.
            var result = LaybackStorage.DeleteLaybackChange(laybackChangeVO);
            Changes.RemoveAll(lbc => lbc.Id == laybackChangeVO.Id);
        
            EventAggregator.GetEvent<LaybackChangeDataEvent>().Publish(
                new LaybackChangeDataEventArgs(laybackChangeVO, DataAction.Delete));
            
            return result;
        }

        [CanBeNull]
        public LaybackChangeVO FindLayback(DateTime theTime)
        {
            // Strictly before: a change at exactly theTime is not picked, and null comes back when
            // none precedes it. Relies on the order kept by InsertChange.
            return Changes.FindLast(s => s.ChangeTime < theTime);
        }
        
        public int GetLaybackMarkerGroupId()
        {
            // Check if it exists, if not create it
            var exists = Marker.MarkerGroups
                .FirstOrDefault(mg => mg.Name == "Layback Changes");
            // Created on first need with a placeholder id of -1, then markers are reloaded so the
            // stored group and its real id become visible; -1 is returned if it still cannot be
            // found.
            if (exists == null)
            {
                MarkerGroup.AddMarkerGroup(new MarkerGroupVO(-1, "Layback Changes", Colors.Yellow));
                Marker.Load();
            }

            return Marker.MarkerGroups.FirstOrDefault(mg => mg.Name == "Layback Changes")?.ID
                ?? -1;
        }
    }
}
