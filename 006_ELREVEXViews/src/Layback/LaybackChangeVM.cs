/*
 * Edits one layback change record for the UI. The constructor takes two clones of the incoming
 * record: OldLaybackChangeVO is kept as the pre-edit snapshot and LaybackChangeVO is the working
 * copy. Each bindable property reads the working copy and writes it through SetProperty, which
 * runs the callback and raises PropertyChanged only when the value differs. Every PropertyChanged
 * sets IsDirty. The owner then sends the working copy to SurveyCommands to add or delete it, or
 * sends both copies for a reversible update.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.Layback
{
	public partial class LaybackChangeVM : ObservableValidator
	{
		[ObservableProperty] private bool _isMarkerLocked;
		[ObservableProperty] private bool _isDirty;

		public LaybackChangeVO OldLaybackChangeVO { get; }
		public LaybackChangeVO LaybackChangeVO { get; }

		public DateOnly Date
		{
			get => DateOnly.FromDateTime(LaybackChangeVO.ChangeTime);
			// Replaces only the date part and keeps the time of day, so a change at 14:30 stays at
			// 14:30 on the new day. PropertyChanged is raised for Date only, not for Time or
			// ChangeTime.
			set => SetProperty(DateOnly.FromDateTime(LaybackChangeVO.ChangeTime), value, LaybackChangeVO, (lbc, changeDate) =>
				{
					lbc.ChangeTime = new DateTime(changeDate, TimeOnly.FromDateTime(lbc.ChangeTime));
				});
		}

		public TimeOnly Time
		{
			get => TimeOnly.FromDateTime(LaybackChangeVO.ChangeTime);
			set => SetProperty(TimeOnly.FromDateTime(LaybackChangeVO.ChangeTime), value, LaybackChangeVO, (lbc, changeTime) =>
				{
					lbc.ChangeTime = new DateTime(DateOnly.FromDateTime(lbc.ChangeTime), changeTime);
				});
		}

		public DateTime ChangeTime
		{
			get => LaybackChangeVO.ChangeTime;
			set => SetProperty(LaybackChangeVO.ChangeTime, value, LaybackChangeVO, (lbc, changeDate) =>
				{
					lbc.ChangeTime = changeDate;
				});
		}

		public double Distance
		{
			get => LaybackChangeVO.Distance;
			set => SetProperty(LaybackChangeVO.Distance, value, LaybackChangeVO, (lbc, distance) =>
				{
					lbc.Distance = distance;
				});
		}

		public double Offset
		{
			get => LaybackChangeVO.Offset;
			set => SetProperty(LaybackChangeVO.Offset, value, LaybackChangeVO, (lbc, offset) =>
				{
					lbc.Offset = offset;
				});
		}

		public string Notes
		{
			get => LaybackChangeVO.Notes;
			set => SetProperty(LaybackChangeVO.Notes, value, LaybackChangeVO, (lbc, notes) =>
				{
					lbc.Notes = notes;
				});
		}

		public bool IsDeleted => LaybackChangeVO.Deleted.HasValue;

		/// <summary>
		/// Applied must be no earlier than both Modified and Deleted; a null Modified or Deleted
		/// is not compared.
		/// </summary>
		public bool IsApplied => LaybackChangeVO.Applied != null && (LaybackChangeVO.Modified == null || LaybackChangeVO.Applied >= LaybackChangeVO.Modified) && (LaybackChangeVO.Deleted == null || LaybackChangeVO.Applied >= LaybackChangeVO.Deleted);

		public LaybackChangeVM(LaybackChangeVO laybackChangeVo)
		{
			OldLaybackChangeVO = (LaybackChangeVO)laybackChangeVo?.Clone();
			LaybackChangeVO = (LaybackChangeVO)laybackChangeVo?.Clone();
		}

		[RelayCommand]
		private void SetDeleted()
		{
			// Deleted is set on the record directly, so no PropertyChanged fires and IsDirty has
			// to be set here. The timestamp is UTC.
			LaybackChangeVO.Deleted = DateTime.UtcNow;
			IsDirty = true;
		}

		public void AddToHistory()
		{
			SurveyCommands.AddLaybackChangeCommand.Execute(LaybackChangeVO);
		}

		public void UpdateInHistory()
		{
			var args = new ReversibleEditCommandArgs<LaybackChangeVO>(OldLaybackChangeVO, LaybackChangeVO);
			SurveyCommands.ReversibleUpdateLaybackChangeCommand.Execute(args);
		}

		public void DeleteFromHistory()
		{
			SurveyCommands.DeleteLaybackChangeCommand.Execute(LaybackChangeVO);
		}

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Setting IsDirty raises PropertyChanged again and re-enters this method. The guard
			// ends that recursion because the field is already true by then.
			if (!_isDirty)
				IsDirty = true;
		}
	}
}
