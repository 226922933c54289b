using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.BGConsumer;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ELREVEX.SerialCom
{
	/// <summary>
	/// Base for ports that pace outgoing characters through a background scheduler and, when
	/// sending a parameter, can wait for each character's echo before sending the next.
	/// </summary>
	public abstract class QueuedPortBase
	{
		public event EventHandler DataSent;
		public event EventHandler DataReceived;
		public event EventHandler PortOpened;
		public event EventHandler PortClosed;
		public event EventHandler Error;

		protected const string EOL = "\r\n";
		protected Timer EchoTimer;
		protected Timer ParameterDeadlineTimer;
		protected Timer PollTimer;
		protected string CurrentParameter = "";
		protected string TheParameterCharSent = "";
		protected bool WaitingForEcho;

		private bool resendIfEchoTimedOut = true;
		private bool cancelIfEchoFailed = true;

		private BackgroundScheduler _bgSender;

		private TimeSpan _pollInterval;
		private TimeSpan sendInterval;

		protected abstract bool SendToPort(string msg);

		protected abstract string ReadFromPort();

		protected QueuedPortBase()
		{
			// Settings are read as text and parsed, so a malformed value throws here and the port
			// is not constructed.
			ResendIfEchoTimedOut = bool.Parse(Utils.SafeGetAppSetting("ResendIfEchoTimedOut", "false"));
			CancelIfEchoFailed = bool.Parse(Utils.SafeGetAppSetting("CancelIfEchoFailed", "false"));
			sendInterval = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("SendInterval", "60")));
			PollInterval = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("PollInterval", "50")));
			ParameterTimeout = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("ParameterTimeout", "4000")));
			EchoTimeout = TimeSpan.FromMilliseconds(int.Parse(Utils.SafeGetAppSetting("EchoTimeout", "600")));

			ParameterDeadlineTimer = new Timer();
			ParameterDeadlineTimer.Elapsed += OnParameterDeadlineTimerTick;
			ParameterDeadlineTimer.Interval = ParameterTimeout.TotalMilliseconds;

			EchoTimer = new Timer();
			EchoTimer.Elapsed += OnEchoTimerTick;
			EchoTimer.Interval = EchoTimeout.TotalMilliseconds;

			// The scheduler is started in the constructor, so queued sends run even before
			// OpenPort is called.
			_bgSender = new BackgroundScheduler { Delay = SendInterval };
			_bgSender.DoWork += BgSenderDoWork;
			_bgSender.RunWorkerCompleted += BGSender_RunWorkerCompleted;
			_bgSender.Start();

			// Each instance registers its own handlers on the shared composite commands, so one
			// command reaches every constructed port.
			MagCommands.SetSendInterval.RegisterCommand(new DelegateCommand<int?>(SetSendTimeInterval));
			MagCommands.SetResendIfEchoTimedOut.RegisterCommand(new DelegateCommand<bool?>(SetResendIfEchoTimedOut));
			MagCommands.SetCancelIfEchoFailed.RegisterCommand(new DelegateCommand<bool?>(SetCancelIfEchoFailed));
		}

		protected void SetResendIfEchoTimedOut(bool? resend)
		{
			ResendIfEchoTimedOut = resend ?? false;
		}

		protected void SetCancelIfEchoFailed(bool? cancel)
		{
			CancelIfEchoFailed = cancel ?? false;
		}

		/// <summary>
		/// Resend parameter character if the echo is not received successfully
		/// Echo is normally expected within EchoTimeout
		/// otherwise assume that device didn't get it and resend will happen immediately
		/// </summary>
		public bool ResendIfEchoTimedOut
		{
			get { return resendIfEchoTimedOut; }
			set
			{
				resendIfEchoTimedOut = value;
				Utils.SaveAppSetting("ResendIfEchoTimedOut", resendIfEchoTimedOut.ToString());
			}
		}

		public bool CancelIfEchoFailed
		{
			get { return cancelIfEchoFailed; }
			set
			{
				cancelIfEchoFailed = value;
				Utils.SaveAppSetting("CancelIfEchoFailed", cancelIfEchoFailed.ToString());
			}
		}

		private void SetSendTimeInterval(int? timeInterval)
		{
			// A null interval becomes 1 ms rather than zero, so the direct-send shortcut in
			// SendParameter is never enabled through this command.
			var tmpMsInterval = timeInterval ?? 1;
			var newTimeInterval = TimeSpan.FromMilliseconds(tmpMsInterval);
			if (newTimeInterval != sendInterval)
			{
				SendInterval = TimeSpan.FromMilliseconds(tmpMsInterval);
				User.Tell($"Send-interval set to {tmpMsInterval}ms", MessageTypes.Confirmation, false);
			}
		}

		/// <summary>
		/// The TimeSpan send-interval for how often we forward TX bytes we got from a GUI to the serial port
		/// All components that use queued logic belong off this QueuedPortBase
		/// </summary>
		public TimeSpan SendInterval
		{
			get { return sendInterval; }
			set
			{
				sendInterval = value;
				Utils.SaveAppSetting("SendInterval", sendInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
				// The scheduler delay is updated at once, so the new pacing applies to items
				// already queued.
				_bgSender.Delay = sendInterval;
			}
		}

		/// <summary>
		/// The TimeSpan we will try to get the entire parameter through when using SendParameterBy.
		/// It is set from the deadline given to SendParameterBy.
		/// If all data in the parameter (param) is not sent by ParameterTimeout then skip the rest of it.
		/// </summary>
		public TimeSpan ParameterTimeout { get; set; }

		/// <summary>
		/// The TimeSpan we will wait for the echo of a sent parameter character to appear.
		/// It counts from the time we send the character to the device,
		/// at which time we start the echo-timer.
		/// If it elapses and ResendIfEchoTimedOut is set, the character is sent again.
		/// </summary>
		public TimeSpan EchoTimeout { get; set; }

		/// <summary>
		/// the name of the port (COMx, UART)
		/// </summary>
		public string PortName { get; set; }

		/// <summary>
		/// The time between polls to the port.
		/// </summary>
		public TimeSpan PollInterval
		{
			get
			{
				return _pollInterval;
			}
			set
			{
				// The running timer is stopped and restarted around the change, so the new
				// interval takes effect from now rather than mid-period.
				if (_pollInterval != value)
				{
					_pollInterval = value;
					if (PollTimer != null)
					{
						var enabled = PollTimer.Enabled;
						if (enabled)
						{
							PollTimer.Stop();
						}
						PollTimer.Interval = _pollInterval.TotalMilliseconds;
						if (enabled)
						{
							PollTimer.Start();
						}
					}
				}
			}
		}

		/// <summary>
		/// Override destructor
		/// </summary>
		~QueuedPortBase()
		{
			PollTimer?.Dispose();
			_bgSender?.Cancel();
		}

		private void OnEchoTimerTick(object sender, EventArgs e)
		{
			//the echo did not come back in time: resend the character
			if (ResendIfEchoTimedOut)
			{
				// The echo timer is left running, so with resend on, the character is resent every
				// EchoTimeout until an echo arrives or the send is cancelled.
				SendNow(TheParameterCharSent);
			}
		}

		private void OnParameterDeadlineTimerTick(object sender, EventArgs e)
		{
			// Fires once per parameter; SendParameterBy restarts it for each new parameter.
			ParameterDeadlineTimer.Stop();

			//1 same the next character in the string. send it
			if (CurrentParameter.Length == 1)
			{
				TheParameterCharSent = CurrentParameter;
				CurrentParameter = "";
				WaitingForEcho = true;
				SendNow(TheParameterCharSent);
				EchoTimer.Start();
			}

			//2 if the time is up, stop and leave the rest of the CurrentParameter unsent.
			else if (CurrentParameter.Length > 1)
			{
				CancelSendParameter("sending parameter took too long. " + DateTime.UtcNow.ToString("HH:mm:ss.fff"));
			}
		}

		private void BGSender_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		private void BgSenderDoWork(object sender, DoWorkEventArgs e)
		{
			var item = e.Argument as ScheduledItem;
			if (item != null)
			{
				var msg = item.Argument as string;

				SendNow(msg);
			}
		}

		public virtual bool OpenPort()
		{
			return _bgSender.Start();
		}

		public virtual bool ClosePort()
		{
			CancelSendParameter("port closed.");
			StopPolling();
			_bgSender.Cancel();
			return true;
		}

		public void SendParameter(string param)
		{
			// Queued characters are paused so they cannot interleave with the parameter characters
			// sent directly below.
			_bgSender.Cancel();
			// With no pacing and no echo handling, the whole parameter goes out in one write and
			// no echo is tracked.
			if (
				SendInterval == TimeSpan.Zero
				&& !ResendIfEchoTimedOut
				&& !CancelIfEchoFailed)
			{
				SendNow(param);
				if (_bgSender.RunState != RunState.Running)
				{
					_bgSender.Start();
				}
			}
			else
			{
				CurrentParameter = param;
				SendNextParameterChar();
			}
		}

		public void SendParameterBy(DateTime deadline, string param)
		{
			_bgSender.Cancel();
			ParameterDeadlineTimer.Stop();
			CurrentParameter = param;
			// A deadline already in the past gives a 1 ms timeout, because a timer interval must
			// be positive.
			ParameterTimeout = deadline - (DateTime.UtcNow);
			ParameterTimeout = ParameterTimeout <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : ParameterTimeout;
			ParameterDeadlineTimer.Interval = ParameterTimeout.TotalMilliseconds;
			ParameterDeadlineTimer.Start();
			SendNextParameterChar();
		}

		protected void SendNextParameterChar()
		{
			// The echo timer restarts for each character, so EchoTimeout counts from the latest
			// send only.
			EchoTimer.Stop();

			if (CurrentParameter.Length == 0)
			{
				WaitingForEcho = false;
				if (_bgSender.RunState != RunState.Running)
				{
					_bgSender.Start();
				}
			}
			else
			{
				//dont send the last character until the deadline expires,
				//the deadline timer sends it.
				if (!(CurrentParameter.Length == 1 && ParameterDeadlineTimer.Enabled))
				{
					TheParameterCharSent = CurrentParameter.Substring(0, 1);
					CurrentParameter = CurrentParameter.Remove(0, 1);
					WaitingForEcho = true;
					SendNow(TheParameterCharSent);
					EchoTimer.Start();
				}
			}
		}

		protected void CancelSendParameter(string reason)
		{
			WaitingForEcho = false;
			ParameterDeadlineTimer.Stop();
			EchoTimer.Stop();

			// The user is told and the queue cleared only when characters were actually left
			// unsent.
			if (CurrentParameter.Length > 0)
			{
				User.Tell("Cancelled sending parameter because " + reason, false);
				CurrentParameter = "";
				ClearQueue();
			}

			// Restarts the scheduler paused by SendParameter or SendParameterBy, so queued sends
			// resume after a cancel.
			if (_bgSender.RunState != RunState.Running)
			{
				_bgSender.Start();
			}
		}

		public void ClearQueue()
		{
			_bgSender.Clear();
		}

		/// <summary>
		/// Send character string
		/// </summary>
		public virtual bool Send(string msg)
		{
			// Any parameter in progress is abandoned first, so the plain command does not
			// interleave with it.
			CancelSendParameter("command was sent: '" + msg + "'");
			return SendChars(msg);
		}

		/// <summary>
		/// Send character string (perhaps one by one)
		/// </summary>
		public virtual bool SendChars(string msg)
		{
			while (msg.Length > 0)
			{
				// Each character is its own scheduled item, so the scheduler delay separates
				// consecutive characters.
				EnqueueMessage(msg.Substring(0, 1), DateTime.MinValue);
				msg = msg.Substring(1);
			}

			return true;
		}

		protected void EnqueueMessage(string msg, DateTime deadline)
		{
			var item = new ScheduledItem() { Argument = msg, Deadline = deadline };
			_bgSender.Enqueue(item);
		}

		/// <summary>
		/// Send this one now to the port, not async, and using both the queue or a parameter timer.
		/// </summary>
		public bool SendNow(string msg)
		{
			var res = false;
			try
			{
				// Port exceptions are reported to the user and turned into a false result;
				// DataSent is raised only on success.
				res = SendToPort(msg);
			}
			catch (Exception ex)
			{
				User.Tell($"Error Sending {msg} to {PortName} : {ex.Message}", false);
				res = false;
			}
			if (res)
			{
				var args = new DataEventArgs() { Data = msg, TimeReceived = DateTime.UtcNow };
				OnDataSent(args);
			}
			return res;
		}

		/// <summary>
		/// Stops polling for new data.
		/// </summary>
		protected void StopPolling()
		{
			if (PollTimer != null)
			{
				PollTimer.Stop();
				PollTimer.Elapsed -= OnPollTimerTick;
				PollTimer = null;
			}
		}

		/// <summary>
		/// Starts polling for new data.
		/// </summary>
		protected void StartPolling()
		{
			if (PollTimer == null)
			{
				PollTimer = new Timer();
				// AutoReset is off; OnPollTimerTick restarts the timer after each read, so reads
				// never overlap.
				PollTimer.AutoReset = false;
				PollTimer.Elapsed += OnPollTimerTick;
			}
			PollTimer.Stop();
			PollTimer.Interval = PollInterval.TotalMilliseconds;
			PollTimer.Start();
		}

		/// <summary>
		/// Gets called each time the <see cref="PollTimer"/> ticks. If data are available, attempts to read data from the port.
		/// </summary>
		private void OnPollTimerTick(object sender, EventArgs e)
		{
			if (PollTimer == null)
			{
				// disabling polling may cause the PollTimer to tick one more time. It should simply be ignored and no more logic should be performed.
				return;
			}
			PollTimer?.Stop();
			Read();
			PollTimer?.Start();
		}

		/// <summary>
		/// Non-blocking read on serial port into a bigger buffer, parse out one char at a time when needede 
		/// </summary>
		protected void Read()
		{
			// returns null if there's nothing to read. 
			// Note that there may not have been a full message received yet.
			// all we can do is get whatevers been received since we looked last
			var receiveBuffer = ReadFromPort();
			if (string.IsNullOrEmpty(receiveBuffer))
			{
				return;
			}

			// While an echo is expected, only the first received character is treated as the echo;
			// the remainder is passed on raw without line splitting.
			var dataReceived = WaitingForEcho ? ConsumeEchoes(receiveBuffer) : ConsumeLines(receiveBuffer);

			NotifyDataReceived(dataReceived);
		}


		private string ConsumeEchoes(string receiveBuffer)
		{
			var echo = receiveBuffer[0].ToString(CultureInfo.InvariantCulture);
			// A mismatching character is still handled as the echo when CancelIfEchoFailed is off.
			if (echo != TheParameterCharSent && CancelIfEchoFailed)
			{
				//CancelIfEchoFailed (boolean switch) This means if we never saw the echo. thats suspicious, 
				//the device shall not be sending us anything that wasnt echo without waiting for our char. 
				//Decide whether to stop sending other chars. 
				CancelSendParameter("echo didn't match. '" + receiveBuffer + "'");
			}
			else
			{
				EchoTimer.Stop();
				//remove the first char because we have already handled that. 
				//yank the chars out as we pass them to the echo methods
				NotifyDataReceived(echo);
				SendNextParameterChar();
				receiveBuffer = receiveBuffer.Remove(0, 1);
			}

			return receiveBuffer;
		}

		private string ConsumeLines(string receiveBuffer)
		{
			if (receiveBuffer.Contains(EOL))
			{
				//handles cases where one EOL comes at the end.
				var lines = receiveBuffer.Split(new[] { EOL }, StringSplitOptions.None);
				// The last piece after the final EOL is an incomplete line and is not announced as
				// a line; e.g. "A\r\nB" announces "A\r\n" and returns "B".
				for (var i = 0; i < lines.Count() - 1; i++)
				{
					var line = lines[i] + EOL;
					NotifyDataReceived(line);
				}

				// The returned remainder is announced straight away by Read, so an incomplete line
				// is reported on its own rather than held for the next read.
				receiveBuffer = lines.LastOrDefault(string.Empty);
			}

			return receiveBuffer;
		}

		private void NotifyDataReceived(string dataReceived)
		{
			if (!string.IsNullOrEmpty(dataReceived))
			{
				var args = new DataEventArgs() { Data = dataReceived, TimeReceived = DateTime.UtcNow };
				OnDataReceived(args);
			}
		}

		protected void OnDataSent(DataEventArgs args)
		{
			DataSent?.Invoke(this, args);
		}

		protected void NotifyPortOpened(EventArgs args)
		{
			PortOpened?.Invoke(this, args);
		}

		protected void OnPortClosed(EventArgs args)
		{
			PortClosed?.Invoke(this, args);
		}

		protected void OnDataReceived(DataEventArgs args)
		{
			DataReceived?.Invoke(this, args);
		}

		protected void OnError(ErrorEventArgs args)
		{
			Error?.Invoke(this, args);
		}
	}
}
