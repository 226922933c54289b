/*
 * Keeps an observable list of targets in step with the target model for a list view, and sets
 * target-marker visibility from the licence. The constructor makes itself the view's model,
 * subscribes to target-data, survey-reload and licence-change events, then reads the licence once.
 * Add, Edit and Delete target events, and any survey reload, rebuild the list from the model
 * sorted by start time. Select events go straight to the view. Selection and export requests from
 * the view are passed on through shared view commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Export;
using static ELREVEX.Model.Target;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.TargetList;

public class TargetListPresentationModel : ITargetListPresentationModel
{
    public TargetListPresentationModel(
        IUnityContainer container,
        IEventAggregator eventAggregator,
        ITargetListView view,
        IViewSelectionModel viewSelectionModel,
        ITargetExporter exporter,
        ILicence licence)
    {
        Container = container;
        EventAggregator = eventAggregator;
        this.viewSelectionModel = viewSelectionModel;
        TargetExporter = exporter;
        Licence = licence;
        TargetModel = Container.Resolve<ITarget>();
        // Targets must exist before the subscriptions on the next lines, because any event handler
        // may call Refresh, which clears and fills this collection.
        Targets = new ();
        View = view;
        View.Model = this;
        SubscribeToEvents();
        dataActionList = new()
        {
            DataAction.Add, DataAction.Edit, DataAction.Delete
        };
        SetLicensedUi();
    }

    private List<DataAction> dataActionList;

    #region Private Methods

    private void SubscribeToEvents()
    {
        EventAggregator.GetEvent<TargetDataEvent>().Subscribe(OnTargetDataEvent, false);
        EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurveyEvent, false);
        EventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(OnLicenseStatusChanged, false);
    }

    private void OnLicenseStatusChanged(EventArgs obj)
    {
        SetLicensedUi();
    }

    private void SetLicensedUi()
    {
        // Recomputed at construction and again on every licence-status change, so granting or
        // revoking the feature shows or hides markers without rebuilding the view.
        TargetMarkerVisibility = Licence.HasPermission(LicenceFeature.TargetMarkers)
                                     ? Visibility.Visible
                                     : Visibility.Collapsed;
    }

    public Visibility TargetMarkerVisibility { get; set; }


    public ITargetExporter TargetExporter { get; set; }

    public ILicence Licence { get; }

    private void OnReloadSurveyEvent(ReloadSurveyEventArgs args)
    {
        Refresh();
    }

    /// <summary>
    /// Select only moves the view's selection and leaves the list alone. Add, Edit and Delete
    /// reload the whole list. Any other action is ignored.
    /// </summary>
    private void OnTargetDataEvent(TargetDataEventArgs args)
    {
        if (args.Action == DataAction.Select)
        {
            View.SelectTarget(args.Target);
        }
        else
        {
            if (dataActionList.Contains(args.Action))
            {
                Refresh();
            }
        }
    }

    public IViewSelectionModel viewSelectionModel { get; set; }

    protected ITarget TargetModel { get; set; }

    private IUnityContainer Container { get; set; }

    #endregion

    #region Public Properties

    public IEventAggregator EventAggregator { get; }


    public ITargetListView View { get; set; }

    /// <summary>
    /// The targets in the system.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<TargetVO> Targets { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// The existing collection is emptied and refilled in place rather than replaced, so anything
    /// bound to this ObservableCollection instance sees the new contents.
    /// </summary>
    public void Refresh()
    {
        Targets.Clear();
        Targets.AddRange(TargetModel.GetTargetsAsCollection(SortOrder.StartTime));
    }

    public void SelectTarget(TargetVO target)
    {
        ViewCommands.SelectTargetCommand.Execute(target);
    }

    public void ExportTargets(List<TargetVO> targets)
    {
        ViewCommands.ShowExportTargetDialog.Execute(targets);
    }

    #endregion
}
