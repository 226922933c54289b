using System.Diagnostics;
using Prism.Commands;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;

namespace ELREVEX.Communication.Commanders
{
    /// <summary>
    /// CommanderBase defines member data and methods common for classes that execute commands called by the user.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The derived class should be stateless. Transaction- or device-related 
    /// information should be in a Config or Settings class. These Config/Settings instances can be 
    /// injected into the class as singletons, 
    /// </para>
    /// <para>
    /// Alternatively, the information can be passed as method arguments. 
    /// This is the better way if a config may change, because the method can refresh its copy with each call.
    /// </para>
    /// </remarks>
    public abstract class CommanderBase : ICommander
    {
        /// <summary>
        /// Register the commands for all instances of the concrete class.
        /// </summary>
        /// <remarks>
        /// This has been implemented by calling the following:
        /// RegisterCommands();
        /// </remarks>
        public abstract void InitCommands();

        /// <summary>
        /// Assemble a collection of commands to register.
        /// </summary>
        protected abstract void LoadCommandList();

        protected List<CommandListItem> CommandList { get; set; } = new();

        /// <summary>
        /// IDeviceProxy instance.
        /// </summary>
        /// <remarks>
        /// Using a base class reference for Proxy property rather than an interface. This is so derived classes 
        /// can be used in conjunction with subclasses of IDeviceProxy (i.e. IRadios and IMags) that contain 
        /// different parameters.
        /// </remarks>
        public IDeviceProxy Proxy { get; set; }

        /// <inheritdoc/>
        public virtual void SendText(string text) => Proxy.Send(text);

        public Protocol Protocol { get; set; } = Protocols.Null;

        public DateTime TimeSettingParameter { get; set; }

        public TimeSpan TimeSettingOffset { get; set; }

        /// <summary>
        /// Default constructror.
        /// </summary>
        protected CommanderBase()
        {
        }

        protected virtual IDeviceConnection Connection { get; set; }

        // ########################################################
        // Commands and derived classes

        /// <summary>
        /// Ping the ping responder.
        /// </summary>
        public void Ping()
        {
        }

        /// <summary>
        /// Register all CompositeCommands and Execution delegates of this instance.
        /// </summary>
        protected void RegisterCommands()
        {
            // The list is rebuilt by the derived class before registration; items added twice
            // would be registered twice.
            LoadCommandList();

            foreach (var cmd in CommandList)
            {
                // Every item is registered with its shared CompositeCommand, so invoking the
                // shared command runs this instance's delegate too.
                cmd.Command.RegisterCommand(cmd.Delegate);
            }
        }

        /// <summary>
        /// Unregister the CompositeCommands and Delegates of the instance.
        /// </summary>
        public void UnregisterCommands()
        {
            // Items whose Delegate is already null are skipped, so this is safe to call after
            // ReleaseResources.
            foreach (var cmd in CommandList)
            {
                if (cmd.Delegate is not null)
                {
                    // Delegate was just checked for null, so the fallback command is never used
                    // here.
                    cmd.Command.UnregisterCommand(cmd.Delegate ?? new Prism.Commands.DelegateCommand<object>((o) => { }));
                    // Clearing Delegate makes a second call skip this item, so unregistering twice
                    // does no harm.
                    cmd.Delegate = null;
                }
            }
        }

        /// <summary>
        /// Release event subscribers and command registrations.
        /// </summary>
        public virtual void ReleaseResources()
        {
            // Events are released and commands unregistered before Proxy is cleared, since
            // handlers may still reach the proxy until they are detached.
            UnsubscribeFromEvents();
            UnregisterCommands();
            // After this, SendText, SendList and LegacySendCommandLine dereference a null Proxy;
            // only Send tolerates it and returns false.
            Proxy = null;
        }

        /// <summary>
        /// Remove delegates from their event regime.
        /// </summary>
        protected virtual void UnsubscribeFromEvents()
        {
        }

        /// <summary>
        /// Send a sequence of messages to be transmitted some time interval apart.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="interMsgDelay"></param>
        /// <param name="startDateTime"></param>
        /// <returns></returns>
        protected virtual bool SendList(List<string> messages, TimeSpan interMsgDelay, DateTime? startDateTime = null)
        {
            // Only an explicit Disconnected status skips the send; a null Connection or any other
            // status still sends the list.
            if (Connection?.ConnectionStatus == DeviceConnectionStatus.Disconnected)
                return false;

            // All deadlines share one start time taken once, so a null start means "now" for the
            // whole list, not per message.
            startDateTime ??= DateTime.UtcNow;
            var nextTimeOffset = TimeSpan.Zero;
            foreach (var item in messages)
            {
                // Each message is scheduled against an absolute deadline rather than sleeping
                // between sends, so send latency does not accumulate. Example: start T, delay 200
                // ms, three messages are due at T, T+200 ms and T+400 ms.
                Proxy!.SendByDeadline(item, startDateTime.Value + nextTimeOffset);
                nextTimeOffset += interMsgDelay;
            }
            return true;
        }

        /// <summary>
        /// Send raw text. Not appended, just sent.
        /// </summary>
        protected bool Send(string textToSend) => Proxy?.Send(textToSend) ?? false;

        protected virtual void PrefaceWithCancelCodes(ref string commandCode) { }

        /// <summary>
        /// Send a command via a specified connection. If a response is required, wait for it until the condition is met or the timeout is reached.
        /// </summary>
        /// <remarks>
        /// <para>This process consists of the following steps:</para>
        /// <para>1. Sends the command code and the parameters (if any) to the Proxy instance associated with the connection.</para>
        /// <para>2. Performs a semaphor wait until the response is received. If msTimeOut = 0, then the call returns immediately after sending.</para>
        /// </remarks>
        /// <param name="commandLine"></param>
        /// <param name="displayText"></param>
        /// <param name="msTimeOut"></param>
        /// <returns>True if the command and parameters are send to the Proxy successfully. However, this does not necessarily mean that the parameters are valid or the command was executed.</returns>
        protected virtual bool LegacySendCommandLine(string commandLine, string displayText, int msTimeOut = 1000, bool isPrefacedWithCancelCodes = false)
        {
            // A pending prompt wait means another request owns the response; sending now would mix
            // replies, so the user is warned and nothing is sent.
            if (Proxy.IsWaitingForPrompt) // request already underway?
            {
                User.Tell(
                    $"Mag busy.\nTry this command later: {displayText}",
                    MessageTypes.Warning
                    );
                return false;
            }

            if (Connection?.ConnectionStatus == DeviceConnectionStatus.Disconnected)
                return false;

            if (string.IsNullOrEmpty(commandLine))
            {
                Logger.WriteLine("Error: Sent command line without command \"" + displayText + "\"", LogCategory.Error);
                return false;
            }

            // Prompts must be honoured again before sending, otherwise the response this call may
            // wait for would be ignored.
            Proxy.IgnoreDevicePrompts = false;
            // Cancel codes are prepended only on request; the base implementation leaves the
            // command line unchanged.
            if (isPrefacedWithCancelCodes)
                PrefaceWithCancelCodes(ref commandLine);
            // The queue is cleared before sending so that WaitForResponse sees only replies to
            // this command, not leftovers from earlier traffic.
            Proxy.ClearQueue();
            var isSent = Send(commandLine);
            // The result reflects only whether the text reached the proxy; a wait that times out
            // does not change it.
            if (msTimeOut != 0) // if msTimeOut is zero, return without waiting for a response
                Proxy.WaitForResponse(TimeSpan.FromMilliseconds(msTimeOut));
            return isSent;
        }
    }

    [DebuggerDisplay("{Name} ({DebugMessage})")]
    public class CommandListItem
    {
        public string Name { get; set; }

        public string DebugMessage { get; set; }

        public CompositeCommand Command { get; set; }

        public DelegateCommand<object> Delegate { get; set; }

        public CommandListItem(CompositeCommand command, string name, DelegateCommand<object> dlgt)
        {
            Name = name;
            Command = command;
            Delegate = dlgt;
            // The count is taken at construction, before this item is registered, so it shows
            // registrations by other instances only.
            DebugMessage = $"{command.RegisteredCommands.Count} reg'ns";
        }

        public CommandListItem(CompositeCommand command, string name, Action<object> action)
        {
            Name = name;
            Command = command;
            // The action is wrapped without a CanExecute predicate, so the delegate is always
            // executable.
            Delegate = new DelegateCommand<object>(action);
            DebugMessage = $"{command.RegisteredCommands.Count} reg'ns";
        }
    }
}
