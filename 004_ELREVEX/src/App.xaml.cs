/*
 * Starts the Prism/Unity desktop application. The constructor first makes sure only one instance
 * runs, using a named event that a second launch signals before it shuts down. It then sets the UI
 * culture and hooks the global exception handlers. Prism builds the module catalog and resolves
 * the shell through ShellPresenter. InitializeModules shows a splash screen while the modules
 * load, offers to remove an older install found in the registry, shows the presenter, and may
 * reopen the last survey database. Bob4UnInstaller scans the current user's uninstall registry
 * entries to find and run that older uninstaller.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Unity;
using Prism.Commands;
using Prism.Ioc;
using Prism.Unity;
using Prism.Modularity;
using Microsoft.Win32;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Update;
using ELREVEX.DataAccess;
using ELREVEX.Model;
using ELREVEX.SerialCom;
using ELREVEX.Parsing;
using ELREVEX.Views;
using ELREVEX.Views.MagView;
using ELREVEX.Communication;
using ELREVEX.DebugTools;
using ELREVEX.Properties;
using Prism.Regions;
using ELREVEX.Views.Setup.SetupWizard;
using PrismExtensions;


namespace ELREVEX
{
   /// <summary>
   /// Interaction logic for App.xaml
   /// </summary>
   public partial class App : PrismApplication
   {
      /// <summary>
      /// ForceSingleInstance runs before anything else, so a second launch signals the running
      /// instance and requests shutdown before any further setup.
      /// </summary>
      public App()
      {
         ForceSingleInstance();
         InitializeComponent();
         // This affects only the UI thread; thread-pool work, such as the update task, keeps the
         // default culture.
         Thread.CurrentThread.CurrentCulture = Utils.AppSettingsCulture;
         InitialiseDebug();
         SetupLogging();
         DispatcherUnhandledException += App_DispatcherUnhandledException;
      }

      private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
      {

      }

      protected override IModuleCatalog CreateModuleCatalog()
      {
         // The catalog is built in code rather than from configuration, and the listed order is
         // the order of registration.
         return new ModuleCatalog()
            .AddModule(typeof(InfrastructureModule))
            .AddModule(typeof(ParsingModule))
            .AddModule(typeof(DataAccessModule))
            .AddModule(typeof(SerialComModule))
            .AddModule(typeof(ModelModule))
            .AddModule(typeof(DebugModule))
            .AddModule(typeof(CommunicationModule))
            .AddModule(typeof(ViewModule))
            .AddModule(typeof(MagModule));
      }

      protected override void RegisterTypes(IContainerRegistry containerRegistry)
      {
      }

      /// <summary>
      /// The container injects the Shell into ShellPresenter, whose constructor sets
      /// View.Presenter. The window returned here therefore already has the presenter as its
      /// DataContext.
      /// </summary>
      protected override Window CreateShell()
      {
         var presenter = this.Container.Resolve<ShellPresenter>();
         return presenter.View;
      }

      protected override void OnInitialized()
      {
         // Runs the update check on the thread pool and is not awaited, so startup is not blocked
         // by it.
         Task.Run(async () => { await AppUpdater.TryInstall(); });
      }

      /// <summary>
      /// OK runs the old uninstaller, which blocks this thread until that process exits. Cancel
      /// only tells the user how to remove the old install later.
      /// </summary>
      protected void CheckForOldVersions()
      {
         Bob4UnInstaller.FindBob4UninstallKey(out RegistryKey bob4Key, out Version bob4Version);
         if (bob4Key != null)
         {
            if (MessageBoxResult.Cancel == MessageBox.Show("BOB " + bob4Version + " found on your computer is incompatible with this version.\r\nOk to uninstall it?", "Version Conflict", MessageBoxButton.OKCancel))
            {
               MessageBox.Show("You can uninstall BOB 4.x later from the start menu with \"Add or Remove Programs\"");
            }
            else
            {
               Bob4UnInstaller.Uninstall();
            }
         }
      }

      /// <summary>
      /// Show(false) keeps the splash open until it is closed explicitly. The finally block closes
      /// it with a zero fade even if module initialization throws.
      /// </summary>
      protected override void InitializeModules()
      {
         var splash = new SplashScreen("Marine-Splash-Screen.png");
         splash.Show(false);
         try
         {
            Console.WriteLine("Initializing modules.");
            base.InitializeModules();
         }
         finally
         {
            splash.Close(new TimeSpan());
         }
         CheckForOldVersions();
         ((Shell)MainWindow).Presenter.Show();

         AppPath.InitFromConfigFile();

         // A missing or unparsable setting counts as false, so the previous database connection is
         // restored only when the setting reads exactly as true. A failure only shows an
         // information message and startup continues.
         if (bool.TryParse(Utils.SafeGetAppSetting("LoadCompletedSafely", "false"), out var close))
         {
            if (close)
            {
               try
               {
                  BOBDBConnection.SetDefaultConnectionString();
               }
               catch
               {
                  User.Tell("Could not open the last survey database.\n", MessageTypes.Information, false);
               }
            }
         }
      }

      protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
      {
         // Lets Prism regions be hosted in Window objects, styled from an application resource.
         // FindResource throws if that key is absent. If the mappings object is null, the
         // registration is skipped but base still runs.
         regionAdapterMappings?.RegisterMapping(typeof(Window), new WindowRegionAdapter(Container.Resolve<IRegionBehaviorFactory>())
         {
            WindowStyle = (Style)Current.FindResource("DefaultWindowRegionAdapterStyle")
         });
         base.ConfigureRegionAdapterMappings(regionAdapterMappings);
      }

      /// <summary>
      /// Prefixes console trace output with the UTC time, for example "[14:03:07.125]  message".
      /// Write and WriteLine each add their own stamp, so several Write calls on one line produce
      /// several stamps.
      /// </summary>
      private class TimeStampedTraceListener : ConsoleTraceListener
      {
         public override void Write(string x)
         {
            base.Write(DateTime.UtcNow.ToString("[HH:mm:ss.fff]  ") + x);
         }
         public override void WriteLine(string x)
         {
            base.WriteLine(DateTime.UtcNow.ToString("[HH:mm:ss.fff]  ") + x);
         }
      }

      /// <summary>
      /// Covers two routes: exceptions on the UI dispatcher, and exceptions on any other thread
      /// through the AppDomain.
      /// </summary>
      private void InitialiseDebug()
      {
         DispatcherUnhandledException += Application_DispatcherUnhandledException;
         AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      }

      private static void SetupLogging()
      {
      }

      /// <summary>
      /// Walks the InnerException chain and indents each level two more spaces. An outer "A"
      /// wrapping "B" gives "A" and then "  B".
      /// </summary>
      void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
      {
         if (e == null) throw new ArgumentNullException(nameof(e));

         var message = new StringBuilder();
         message.AppendLine("UI raised an exception: ");
         var ex = e.Exception; var prefix = "";
         while (ex != null)
         {
            message.AppendLine(prefix + ex.Message);
            ex = ex.InnerException;
            prefix += "  ";
         }
         MessageBox.Show(message.ToString(), "Unhandled Exception");
      }

      private static void RedirectConsoleOutput(string filename)
      {
         var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
         var writer = new StreamWriter(fileStream);
         writer.AutoFlush = true;
         TextWriter stream = TextWriter.Synchronized(writer);
         Console.SetOut(stream);
      }

      /// <summary>
      /// Uses the same chain walk as the UI handler, but the prefix grows by "  &gt; " per level,
      /// so a third-level message starts with "  &gt;   &gt; ".
      /// </summary>
      void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         var ex = ((Exception)e.ExceptionObject);
         var message = new StringBuilder();
         message.AppendLine("Background thread raised exception: ");
         var prefix = "";
         while (ex != null)
         {
            message.AppendLine(prefix + ex.Message);
            ex = ex.InnerException;
            prefix += "  > ";
         }
         MessageBox.Show(message.ToString(), "Unhandled Exception");
      }

      #region Ensure only one instance of Bob can run

      /// <summary>
      /// Every instance must use the same system-wide event name for the single-instance handshake
      /// to work.
      /// </summary>
      private readonly string _appRunningEventId = "Bob Instance Running";
      private EventWaitHandle _appRunningEventHandle;
      /// <summary>
      /// Restores the window from minimized and activates it. Setting Topmost on and then off
      /// raises it above other windows without leaving it always on top.
      /// </summary>
      private void FocusOnTop(Window wnd)
      {
         if (wnd == null)
            return;
         wnd.WindowState = WindowState.Normal;
         wnd.Activate();
         wnd.Topmost = true;  // important
         wnd.Topmost = false; // important
         wnd.Focus();
      }

      /// <summary>
      /// If the named event already exists, another instance owns it, so this launch signals it and
      /// shuts down. Otherwise it creates the event unsignalled, and a background loop waits on it
      /// for the life of the process.
      /// </summary>
      private void ForceSingleInstance()
      {
         try
         {
            _appRunningEventHandle = EventWaitHandle.OpenExisting(_appRunningEventId);
            _appRunningEventHandle.Set();
            // Explicit shutdown mode also makes Shell_Closing save settings without asking for
            // confirmation.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            this.Shutdown();
            return;
         }
         catch (WaitHandleCannotBeOpenedException)
         {
            // no Bob instance was running, so we continue
            _appRunningEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset, this._appRunningEventId);
         }

         Task.Run(() =>
         {
            // The event is auto-reset, so each Set from a later launch releases exactly one wait,
            // and the loop then blocks again.
            while (this._appRunningEventHandle.WaitOne())
            {
               // Windows may only be touched on the UI thread, hence the dispatcher call.
               Application.Current.Dispatcher.BeginInvoke((Action)(() =>
               {
                  Window wnd = Application.Current.MainWindow;
                  if (wnd?.IsVisible ?? false)
                  {
                     FocusOnTop(wnd);
                  }
                  else
                  {
                     // When the main window is not visible, every open setup wizard window is
                     // brought forward instead.
                     foreach (Window iwnd in Application.Current.Windows)
                     {
                        if (iwnd is SetupWizardView)
                        {
                           FocusOnTop(iwnd);
                        }
                     }
                  }
               }));
            }
         });
      }
      #endregion
   }
   static class Bob4UnInstaller
   {
      public static void Uninstall()
      {
         try
         {
            FindBob4UninstallKey(out var bob4key, out var version);
            if (bob4key == null)
               return;
            var uninstallCmd = bob4key?.GetValue("UninstallString")?.ToString();
            var parts = uninstallCmd?.Split(" ");
            // A command with no arguments, or no UninstallString at all, only shows a message.
            if (parts == null || parts.Length < 2)
            {
               MessageBox.Show("Could not get the necessary information to uninstall BOB " + version);
               return;
            }
            var procExe = parts[0];
            var procArg = String.Join(' ', parts.Skip(1));
            var proc = Process.Start(procExe, procArg);
            proc.WaitForExit();
            var exitStatus = proc.ExitCode;
            if (exitStatus != 0)
            {
               // Removal was cancelled or something
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Returns the first entry whose display name and publisher start with the checked prefixes
      /// (case-insensitive) and whose major version is below 8. The same key is also set as the out
      /// parameter, and it stays null when nothing matches.
      /// </summary>
      public static RegistryKey FindBob4UninstallKey(out RegistryKey bob4Key, out Version version)
      {
         bob4Key = null;
         // On return, version holds the last version parsed, even from a non-matching entry such
         // as 9.0, so callers test the key rather than the version.
         version = null;
         string location = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
         // A missing Uninstall key yields an empty list, so the loop does nothing.
         var subKeyName = Registry.CurrentUser.OpenSubKey(location)?.GetSubKeyNames() ?? Array.Empty<string>();
         foreach (var key in subKeyName)
         {
            var r = Registry.CurrentUser.OpenSubKey(location + "\\" + key);
            string aname = r?.GetValue("DisplayName")?.ToString() ?? "";
            string apub = r?.GetValue("Publisher")?.ToString() ?? "";
            if (aname.ToLower().StartsWith("bob") && apub.ToLower().StartsWith("marine magnetics"))
            {
               if (!Version.TryParse(r?.GetValue("DisplayVersion")?.ToString() ?? "0.0.0.0", out version))
                  continue;
               if (version.Major < 8)
               {
                  bob4Key = r;
                  break;
               }
            }
         }
         return bob4Key;
      }
   }
}
