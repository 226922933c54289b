/*
 * Keeps an in-memory list of survey targets in step with target storage and announces changes. The
 * constructor registers commands that send UI add, update and delete requests to Add, Edit and
 * Delete. Each of these writes to storage first. Only if storage succeeds does it update Targets
 * and publish a TargetDataEvent carrying the target and the action. Targets is empty until Load
 * reads the stored list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Commands;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;


namespace ELREVEX.Model
{
    public class Target : ITarget, IImportModel<TargetVO>
    {

        public enum SortOrder
        {
            Name = 0,
            StartTime = 1
        }

        protected IEventAggregator EventAggregator;

        public IGPS Gps { get;}

        public Target(IEventAggregator eventAggregator, IGPS gps)
        {
            Gps = gps;
            EventAggregator = eventAggregator;
            RegisterTargetCommands();
            Targets = new List<TargetVO>();
        }

        public List<TargetVO> Targets { get; private set; }


        /// <summary>
        /// Each DelegateCommand wraps one method and is registered with the matching shared command
        /// from SurveyCommands, so executing that shared command reaches this instance; the bool
        /// results are discarded.
        /// </summary>
        protected void RegisterTargetCommands()
        {
            var updateTargetCommand = new DelegateCommand<TargetVO>(vo => Edit(vo));
            var addTargetCommand = new DelegateCommand<TargetVO>(vo => Add(vo));
            var deleteTargetCommand = new DelegateCommand<TargetVO>(vo => Delete(vo));

            UpdateTargetCommand.RegisterCommand(updateTargetCommand);
            AddTargetCommand.RegisterCommand(addTargetCommand);
            DeleteTargetCommand.RegisterCommand(deleteTargetCommand);
        }


        public void Load()
        {
            Targets = GetTargetList();
        }


        public bool Add(TargetVO targetVO)
        {
            if (targetVO == null || !TargetStorage.Create(targetVO)) return false;
            // Add appends the caller's object, while Edit and Delete reload the whole list from
            // storage. A stored target that Create updated is replaced rather than listed twice.
            Targets.RemoveAll(t => t.Id == targetVO.Id);
            Targets.Add(targetVO);
            EventAggregator.GetEvent<TargetDataEvent>().Publish(new TargetDataEventArgs(targetVO, DataAction.Add));
            return true;
        }

        private List<TargetVO> GetTargetList() =>  TargetStorage.ReadAll();



        public bool Edit(TargetVO targetVO)
        {            
            if (!TargetStorage.Update(targetVO)) return false;
            // Reloads from storage instead of patching the list, so afterwards Targets holds the
            // objects storage returns, not the one passed in.
            Targets = GetTargetList();
            TargetDataEventArgs args = new TargetDataEventArgs(targetVO, DataAction.Edit);
            EventAggregator.GetEvent<TargetDataEvent>().Publish(args);
            return true;
        }

        /// <summary>
        /// Acts on storage alone: no event is published and Targets keeps its entries until Load or
        /// another reload replaces it.
        /// </summary>
        public bool DeleteAll() => TargetStorage.DeleteAll();



        public bool Delete(TargetVO targetVO)
        {
            if (targetVO == null) return false;

            // The user must answer Ok; any other answer returns false before storage is touched
            // and without an event.
            if (User.Ask(Infrastructure.Dialogs.Question.DeleteTarget) != Infrastructure.Dialogs.ModalMessageBox.Ok) return false;

            if (!TargetStorage.Delete(targetVO)) return false;
            Targets = GetTargetList();
            TargetDataEventArgs args = new TargetDataEventArgs(targetVO, DataAction.Delete);
            EventAggregator.GetEvent<TargetDataEvent>().Publish(args);
            return true;
        }


        /// <summary>
        /// Sorts a fresh read from storage rather than Targets. Name order uses the current
        /// culture's string comparison, StartTime order compares Start values, and any other
        /// SortOrder value keeps storage order.
        /// </summary>
        public ObservableCollection<TargetVO> GetTargetsAsCollection(SortOrder order)
        {
            ObservableCollection<TargetVO> data = new ObservableCollection<TargetVO>();

            List<TargetVO> targetList = GetTargetList();
            if (order == SortOrder.Name)
                targetList.Sort(CompareTargetsByName);
            else if (order == SortOrder.StartTime )
                targetList.Sort(CompareTargetsByStartTime);


            data.AddRange(targetList);
            return data;
        }

        /// <summary>
        /// Built from each target's own Clone, so callers get a separate list they can reorder or
        /// extend without changing Targets.
        /// </summary>
        public List<TargetVO> CloneTargets() => Targets.Select(target => target.Clone()).ToList();


        private int CompareTargetsByName(TargetVO t1, TargetVO t2)
        {
            return string.Compare(t1.Name, t2.Name, StringComparison.CurrentCulture);
        }

        private int CompareTargetsByStartTime(TargetVO t1, TargetVO t2)
        {
            return DateTime.Compare(t1.Start, t2.Start);
        }
    }
}
