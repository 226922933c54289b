/*
 * Presenter for the Shell window, created by the container. It attaches itself to the view and
 * subscribes to survey reload events. It keeps the window title as a fixed prefix plus the survey
 * name, following both reload events and changes to the SurveyName dependency property, and
 * republishes window activation as ShellActivatedEvent. Show must be called for the survey to be
 * resolved and name tracking to start.
 */
using System;
using System.ComponentModel;
using Unity;
using Prism.Commands;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model;
using ELREVEX.Communication;

namespace ELREVEX
{
   public class ShellPresenter
   {
      /// <summary>
      /// View.Presenter is set early so the view's activation handlers can forward to this object.
      /// </summary>
      public ShellPresenter(IUnityContainer container, Shell view, IEventAggregator eventAggregator)
      {
         View = view;
         EventAggregator  = eventAggregator;
         View.Presenter = this;
         EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey);

         Container = container;
         WebServerCommands.StartCommand.RegisterCommand(new DelegateCommand<object>(StartWebServer));
         WebServerCommands.StopCommand.RegisterCommand(new DelegateCommand<object>(StopWebServer));
      }

      private IUnityContainer Container { get; set; }
      private IEventAggregator EventAggregator { get; set; }

      private ISurvey Survey { get; set; }

      public Shell View { get; set; }

      /// <summary>
      /// Detaches the SurveyName listener that Initialize added, looked up on the concrete Survey
      /// type.
      /// </summary>
      ~ShellPresenter()
      {
         if (Survey != null)
            DependencyPropertyDescriptor.FromProperty(Model.Survey.SurveyNameProperty, typeof(Survey)).RemoveValueChanged(Survey, OnSurveyNameChanged);
      }

      public void Initialize()
      {
         // Each call adds one more value-changed listener; Show is the caller.
         Survey = Container.Resolve<ISurvey>();
         SetWindowTitle(Survey.SurveyName);
         DependencyPropertyDescriptor.FromProperty(Model.Survey.SurveyNameProperty, typeof(Survey)).AddValueChanged(Survey, OnSurveyNameChanged);
      }

      private void StartWebServer(object noParam)
      {
      }

      private void StopWebServer(object noParam)
      {
      }

      void OnSurveyNameChanged(object survey, EventArgs args)
      {
         // The sender is the survey whose name changed; a sender that is not an ISurvey is
         // ignored.
         var s = survey as ISurvey;
         if (s != null) SetWindowTitle(s.SurveyName);
      }

      public void RaiseShellActivatedEvent(bool isActivated)
      {
         EventAggregator.GetEvent<ShellActivatedEvent>().Publish(isActivated);
      }

      public void OnReloadSurvey(ReloadSurveyEventArgs args)
      {
         // Null arguments reset the title to the bare name. A cancelled load gives a title ending
         // in "No Survey", and a finished load uses the new survey's name. Any other combination
         // leaves the title unchanged.
         if (args == null)
         {
            SetWindowTitle("Bob");
         }
         else
         {
            if (args.IsBeforeLoad && args.IsLoadCancelled)
            {
               SetWindowTitle("No Survey");
            }
            if(args.IsAfterLoad)
            {
               SetWindowTitle(args.Survey.SurveyName);
            }
         }
      }

      private void SetWindowTitle(string surveyName)
      {
         View.Title = "BOB :: " + surveyName;
      }

      public void Show()
      {
         this.Initialize();
         // Passes no parameter to the setup view command once the survey is resolved.
         ViewCommands.ShowSetupViewCommand.Execute(null);
      }
   }
}
