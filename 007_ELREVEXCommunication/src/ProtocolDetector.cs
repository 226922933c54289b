using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.DeviceConnection;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using Prism.Events;
using Mag = ELREVEX.Infrastructure.Mag;
using MagProtocols = ELREVEX.Infrastructure.Mag.Protocols;

namespace ELREVEX.Communication
{
	/// <summary>
	/// Detection for what communication the mag may be using.
	/// </summary>
	public class ProtocolDetector : IProtocolDetector
	{
		private readonly IMag _mag;
		private readonly ITransceiver _txcvr;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eventAggregator"></param>
		/// <param name="txcvr"></param>
		/// <param name="mag"></param>
		public ProtocolDetector(IEventAggregator eventAggregator, ITransceiver txcvr, IMag mag)
		{
			_eventAggregator = eventAggregator;
			_txcvr = txcvr;
			_mag = mag;

			// Detection state follows the serial link only; other device types are ignored in
			// OnDeviceConnectionChanged.
			_eventAggregator.GetEvent<DeviceConnectionChangedEvent>().Subscribe(OnDeviceConnectionChanged);
		}

		public DateTime LastTimeMagProtocolRequested { get; private set; }
		public DateTime LastTimeMagProtocolDetected { get; set; }

		public DateTime LastTimeTxcvrProtocolRequested { get; private set; }
		public DateTime LastTimeTxcvrProtocolDetected { get; set; }

		public DateTime LastTimeConnectionOpened { get; private set; }

		/// <summary>
		/// Minimum time between request for info responses, to avoid flooding mag and causing timeouts.
		/// </summary>
		private readonly TimeSpan _minRequestInterval = TimeSpan.FromSeconds(5);

		/// <summary>
		/// True iff we haven't determined protocol.
		/// </summary>
		public bool IsMagProtocolUnknown => LastTimeMagProtocolDetected == DateTime.MinValue;

		/// <summary>
		/// True iff we haven't determined protocol.
		/// </summary>
		public bool IsTxcvrProtocolUnknown => LastTimeTxcvrProtocolDetected == DateTime.MinValue;

		/// <summary>
		/// The amount of time since we last requested info from the mag.
		/// </summary>
		public TimeSpan ElapsedSinceMagRequest => DateTime.UtcNow - LastTimeMagProtocolRequested;

		/// <summary>
		/// The amount of time since we last requested info from the txcvr.
		/// </summary>
		public TimeSpan ElapsedSinceTxcvrRequest => DateTime.UtcNow - LastTimeTxcvrProtocolRequested;

		public void RequestProtocol()
		{
			// Each device is asked at most once per 5 seconds, and never again once its protocol
			// is detected. After a reset, the request time is MinValue, so the first call always
			// sends.
			if (IsMagProtocolUnknown && ElapsedSinceMagRequest > _minRequestInterval)
			{
				LastTimeMagProtocolRequested = DateTime.UtcNow;
				MagCommands.GetAllStatusInfo.Execute(null);
			}

			if (IsTxcvrProtocolUnknown && ElapsedSinceTxcvrRequest > _minRequestInterval)
			{
				LastTimeTxcvrProtocolRequested = DateTime.UtcNow;
				TxcvrCommands.GetAllStatusInfo.Execute(null);
			}
		}

		private void OnDeviceConnectionChanged(DeviceConnectionChangedEventArgs args)
		{
			if (args.DeviceDescriptor.DeviceType != DeviceType.Mag)
			{
				return;
			}

			// Only a fresh open from Disconnected starts detection, so repeated Connected notices
			// do not reset the request timers.
			if (args.NewConnectionStatus == DeviceConnectionStatus.Connected && args.OldConnectionStatus == DeviceConnectionStatus.Disconnected)
			{
				// Disconnect has already set every timestamp to MinValue, so both devices count as
				// unknown and the 5 second throttle passes at once.
				DetectProtocol(null);           // Stats must be reset before!
				LastTimeConnectionOpened = DateTime.UtcNow;
			}

			if (args.NewConnectionStatus == DeviceConnectionStatus.Disconnected)
			{
				ResetDetectionStats();
			}
		}

		private void ResetDetectionStats()
		{
			LastTimeMagProtocolRequested = DateTime.MinValue;
			LastTimeMagProtocolDetected = DateTime.MinValue;
			LastTimeTxcvrProtocolRequested = DateTime.MinValue;
			LastTimeTxcvrProtocolDetected = DateTime.MinValue;
			LastTimeConnectionOpened = DateTime.MinValue;
		}

		// Called by IO thread via ResponderBase
		public void DetectProtocol(IDeviceRO response)
		{
			if (response == null)
			{
				// This is not a response that we get from mag or txcvr, it is called by connected event. It initiates detecting the protocol.
				RequestProtocol();

				// If Serial port opens, mag and txcvr are assume compatible protocols. So Txcvr detection implies Mag detection also.
				LastTimeMagProtocolDetected = DateTime.UtcNow;

				return;
			}

			switch (response)
			{
				case ITimeRO:
					HandleTimeResponse((ITimeRO)response);
					break;
				case MagReadingRO:
					HandleMagReadingResponse((MagReadingRO)response);
					break;
				case TxcvrVersionRO:
					// The type test alone also matches subclasses, so the exact ResponseName keeps
					// a derived response from being treated as this one.
					if (response.ResponseName == "TxcvrVersionRO")
					{
						HandleTxcvrVersionResponse((TxcvrVersionRO)response);
					}
					break;
				case NodeVersionRO:
					if (response.ResponseName == "NodeVersionRO")
					{
						HandleNodeVersionResponse((NodeVersionRO)response);
					}
					break;
				// NodeId "0" marks the transceiver's own version reply. Any other node is the mag.
				case SynVersionRO when response.ResponseName == "SynVersionRO" && ((SynVersionRO)response).NodeId == "0":
					HandleSynTxcvrVersionResponse((SynVersionRO)response);
					break;
				case SynVersionRO when response.ResponseName == "SynVersionRO" && ((SynVersionRO)response).NodeId != "0":
					HandleSynVersionResponse((SynVersionRO)response);
					break;
				case Syn2VersionRO when response.ResponseName == "Syn2VersionRO" && ((Syn2VersionRO)response).NodeId == "0":
					HandleSynTxcvrVersionResponse((Syn2VersionRO)response);
					break;
				// NodeId "0" was taken by the case above, so this case only sees mag replies.
				case Syn2VersionRO when response.ResponseName == "Syn2VersionRO":
					HandleSyn2VersionResponse((Syn2VersionRO)response);
					break;
			}
		}

		private void HandleTimeResponse(ITimeRO timeRo)
		{
			// Both mag and txcvr have time.
			RequestProtocol();
		}

		private void HandleMagReadingResponse(MagReadingRO magReadingRo)
		{
			// Mag readings come before reporting, regardless of protocol, synapse or original.
			RequestProtocol();
		}

		private void HandleTxcvrVersionResponse(TxcvrVersionRO rsp)
		{
			if (rsp == null)
			{
				return;
			}

			Mag.Protocol oldProtocol = _txcvr.Protocol;
			// The protocol is read before the firmware and API are set, so WarnUserIfIncompatible
			// can tell whether the transceiver protocol actually changed.
			Mag.Protocol newProtocol = GetTxcvrProtocol(rsp.Version);

			_txcvr.FirmwareVersion = rsp.Version;
			CommunicationCommands.SetTxcvrApi.Execute(newProtocol);

			WarnUserIfIncompatible(oldProtocol);
			LastTimeTxcvrProtocolDetected = DateTime.UtcNow;
		}

		/// <summary>
		/// The node version of mag (versus txcvr) indicates mag is synapse.
		/// </summary>
		/// <param name="response"></param>
		private void HandleNodeVersionResponse(NodeVersionRO response)
		{
			if (response == null)
			{
				return;
			}

			// Synapse only
			_mag.FirmwareVersion = response.Version.ToString();

			// SetApi runs only when the generation differs, so repeated version replies do not
			// switch the command set again.
			if (_mag.Structure.Protocol.Version != MagProtocols.Synapse1.Version)
			{
				CommunicationCommands.SetApi.Execute(MagProtocols.Synapse1);
			}

			// Both mag and txcvr have responded
			LastTimeMagProtocolDetected = DateTime.UtcNow;
		}

		private void HandleSynTxcvrVersionResponse(SynVersionRO rsp)
		{
			if (rsp == null)
			{
				return;
			}

			Mag.Protocol oldProtocol = _txcvr.Protocol;
			Mag.Protocol newProtocol = GetTxcvrProtocol(rsp.FirmwareVersion);

			_txcvr.FirmwareVersion = rsp.FirmwareVersion;
			CommunicationCommands.SetTxcvrApi.Execute(newProtocol);

			WarnUserIfIncompatible(oldProtocol);
			LastTimeTxcvrProtocolDetected = DateTime.UtcNow;
		}

		/// <summary>
		/// The version response of mag (versus txcvr) indicates synapse.
		/// </summary>
		/// <param name="rsp"></param>
		protected void HandleSynVersionResponse(SynVersionRO rsp)
		{
			_mag.FirmwareChecksum = rsp.FirmwareChecksum;

			// A missing version or the NoMag marker is recorded as "na" instead of a version
			// string.
			if (rsp.FirmwareVersion == null || rsp.FirmwareVersion == FirmwareVersions.NoMag)
			{
				_mag.FirmwareVersion = "na";
			}
			else
			{
				_mag.FirmwareVersion = rsp.FirmwareVersion?.ToString();
			}

			if (_mag.Structure.Protocol.Version != MagProtocols.Synapse1.Version)
			{
				CommunicationCommands.SetApi.Execute(MagProtocols.Synapse1);
			}

			// Both mag and txcvr have responded
			LastTimeMagProtocolDetected = DateTime.UtcNow;
		}

		/// <summary>
		/// The version response of mag (versus txcvr) indicates synapse version 2.
		/// </summary>
		/// <param name="rsp"></param>
		protected void HandleSyn2VersionResponse(Syn2VersionRO rsp)
		{
			_mag.FirmwareChecksum = rsp.FirmwareChecksum;

			if (rsp.FirmwareVersion == null || rsp.FirmwareVersion == FirmwareVersions.NoMag)
			{
				_mag.FirmwareVersion = "na";
			}
			else
			{
				_mag.FirmwareVersion = rsp.FirmwareVersion?.ToString();
			}

			if (_mag.Structure.Protocol.Version != MagProtocols.Synapse2.Version)
			{
				CommunicationCommands.SetApi.Execute(MagProtocols.Synapse2);
			}

			// Both mag and txcvr have responded
			LastTimeMagProtocolDetected = DateTime.UtcNow;
		}

		/// <summary>
		/// Give user guidance in event of device protocols don't match.
		/// </summary>
		/// <param name="oldProtocol"></param>
		protected void WarnUserIfIncompatible(Mag.Protocol oldProtocol)
		{
			// The warning shows only when the transceiver protocol changed and the pair is
			// incompatible, so a repeated reply with no change does not show the dialog again.
			if (oldProtocol != _txcvr.Protocol && !Api.IsCompatible(_mag.Structure.Protocol, _txcvr.Protocol))
			{
				User.ShowHelpfulMessage(
					"Check the transceiver status and mag type.\r\nThe detected transceiver is not compatible with the current mag type.\r\n",
					"Incompatible transceiver-mag combo?", Infrastructure.Help.HelpId.MagTxcvrCompatibility);
			}
		}

		/// <summary>
		/// Decode the protocol protocol
		/// </summary>
		/// <param name="firmwareVersion"></param>
		/// <returns></returns>
		public static Mag.Protocol GetTxcvrProtocol(Version firmwareVersion)
		{
			// The firmware is compared against upper bounds in ascending order. Anything at or
			// below MaxTxcvrOriginal is Original, anything at or below MaxTxcvrSyn1 is Syn1, and
			// every later version is Syn2.
			if (firmwareVersion <= FirmwareVersions.MaxTxcvrOriginal)
			{
				return MagProtocols.TxcvrOriginal;
			}

			if (firmwareVersion <= FirmwareVersions.MaxTxcvrSyn1)
			{
				return MagProtocols.TxcvrSyn1;
			}

			return MagProtocols.TxcvrSyn2;
		}
	}
}
