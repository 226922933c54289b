/*
 * Builds the Syn2 template set. It holds Syn2 variants of the is-master, power, sample-rate,
 * status, time, transceiver GPS, version and zero-depth replies, combined with factories borrowed
 * from MagSyn1TemplateList, MagTemplateList and the transceiver lists. GetTemplates creates every
 * template anew, adds the #clst template both with and without checksum, and assigns the caller's
 * Protocol to each before returning. Unlike the Syn1 list, it adds none of MagTemplateList's
 * original templates but does include the node version template. The Syn2 version and time
 * factories are public and also appear in the Syn1 list.
 */
using System;
using System.Collections.Generic;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Responses.Transceiver;

namespace ELREVEX.Parsing.Templates
{
	public class MagSyn2TemplateList
	{
		#region non version specific

		public static List<Template> GetTemplates(Protocol protocol)
		{
			// A separate instance of the Syn1 #clst template with HasChecksum off. The later
			// MagSyn1TemplateList.SetIdResponseTemplate() entry keeps the checksum variant, and
			// changing this copy leaves that one untouched.
			var idResponse = MagSyn1TemplateList.SetIdResponseTemplate();
			idResponse.HasChecksum = false;
			var templates = new List<Template>
			{
				SetSyn2IsMasterResponseTemplate(),
				SetSyn2PowerResponseTemplate(),
				SetSyn2SampleRateResponseTemplate(),
				SetSyn2StatusTemplate(),
				SetSyn2TimeTemplate(),
				SetSyn2TxcvrGpsSyncTemplate(),
				SetSyn2VersionResponseTemplate(),
				SetSyn2ZeroDepthTemplate(),
				idResponse,
				MagSyn1TemplateList.SetAltimeterResponseTemplate(),
				MagSyn1TemplateList.SetClearMasterResponseTemplate(),
				MagSyn1TemplateList.SetConsResponseTemplate(),
				MagSyn1TemplateList.SetDataFormatResponseTemplate(),
				MagSyn1TemplateList.SetIdResponseTemplate(),
				MagSyn1TemplateList.SetLeakResponseTemplate(),
				MagSyn1TemplateList.SetLedResponseTemplate(),
				MagSyn1TemplateList.SetReadingTemplate(),
				MagSyn1TemplateList.SetSampleRateFromTerminalTemplate(),
				MagSyn1TemplateList.SetNodeTerminatedResponseTemplate(),
				MagSyn1TemplateList.SetVersionResponseTemplate(),
				MagTemplateList.SetTxcvrVersionTemplate(),
				MagTemplateList.SetNodeVersionTemplate(),
				TxcvrSyn2TemplateList.SetSyn2TxcvrVersionResponseTemplate(),
				TxcvrSyn1TemplateList.SetSyn1VersionResponseTemplate()

			};

			// Protocol is set last so that templates borrowed from the Syn1, Mag and transceiver
			// lists also carry this caller's protocol.
			foreach (var template in templates)
			{
				template.Protocol = protocol;
			}

			return templates;
		}

		/// <summary>
		/// The Syn2 reply adds a fourth single-digit field, IsSetAfterBoot. "#cmds,5,1,0" matches
		/// here but not the three-field Syn1 pattern, whose end anchor rejects the extra field.
		/// </summary>
		public static Template SetSyn2IsMasterResponseTemplate()
		{
			return new Template(new SynIsMasterRO())
			{
				TemplateName = "Syn2 is-master response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cmds,\d*,\d,\d$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsOn", "bool", false),
					new TemplateField("IsSetAfterBoot", "bool", false)
				}
			};

		}

		#endregion

		#region Syn2 specific

		/// <summary>
		/// Both versions must be dotted triples, e.g. "#fver,3,1.2.3,ab12,2.0.0,X". The trailing
		/// ",?.*" lets a ProductId field be present or absent. FirmwareVersion and ProtocolVersion
		/// are typed System.Version, matching that three-part form.
		/// </summary>
		public static Template SetSyn2VersionResponseTemplate()
		{
			return new Template(new Syn2VersionRO())
			{
				TemplateName = "SYN2 Version Response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#fver,\d*,\d+\.\d+\.\d+,.*,\d+\.\d+\.\d+,?.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("FirmwareVersion", typeof(Version).ToString(), false),
					new TemplateField("FirmwareChecksum", typeof(string).ToString(), false),
					new TemplateField("ProtocolVersion", typeof(Version).ToString(), false),
					new TemplateField("ProductId", typeof(string).ToString(), true)
				}

			};
		}

		/// <summary>
		/// There is no SyncStatus field, unlike the Syn1 time reply. The time text must start with
		/// six digits followed by "/", and Time is typed DateTime.
		/// </summary>
		public static Template SetSyn2TimeTemplate()
		{
			return new Template(new Syn2TimeRO())
			{
				TemplateName = "SYN 2.0 Time Template",
				IsDelimited = true,
				HasChecksum = false,
				ChecksumStart = 0,
				IdentifyingPattern = @"^\#time,\d*,\d{2}\d{2}\d{2}/\d*:\d*:\d*\.\d$",
				FieldDelimiters = new[] { "," },
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("Time", typeof(DateTime).ToString(), false),
				}
			};
		}

		/// <summary>
		/// Same fields and response object as the Syn1 #rmag template; only the sentence name
		/// "#pwrt," differs. The pattern checks just that prefix.
		/// </summary>
		private static Template SetSyn2PowerResponseTemplate()
		{
			return new Template(new SynPowerRO())
			{
				TemplateName = "Sensor power status response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#pwrt,",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("IsOn", typeof(bool).ToString(), false),
				}
			};
		}

		/// <summary>
		/// Reads four fields where the Syn1 #smpl reply has two: a node id and an on flag come
		/// before Rate. The pattern checks only the "#smpl," prefix.
		/// </summary>
		private static Template SetSyn2SampleRateResponseTemplate()
		{
			return new Template(new SynSampleRateRO())
			{
				TemplateName = "SYN Sample Rate response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#smpl,",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("IsOn", typeof(bool).ToString(), false),
					new TemplateField("Rate", typeof(double).ToString(), false),
				}
			};
		}

		/// <summary>
		/// The pattern fixes the node id to 0 and needs six numeric fields after the sentence name,
		/// e.g. "#gpos,0,1,1,2,3,100". The two output-enabled fields carry an empty type string,
		/// while GpsType, Status and SyncPrecision are ints.
		/// </summary>
		private static Template SetSyn2TxcvrGpsSyncTemplate()
		{
			return new Template(new SynTxcvrGpsStatusRO())
			{
				TemplateName = "SYN Transceiver Gps Status Response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#gpos,0,\d*,\d*,\d*,\d*,\d*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("RawOutputEnabled", "", false),
					new TemplateField("ProcessedOutputEnabled", "", false),
					new TemplateField("GpsType", typeof(int).ToString(), false),
					new TemplateField("Status", typeof(int).ToString(), false),
					new TemplateField("SyncPrecision", typeof(int).ToString(), false)
				}
			};
		}

		/// <summary>
		/// Reads five fields: a node id of any text, a single-digit IsSet flag, and two signed
		/// decimals for Voltage and Depth, e.g. "#dzro,2,1,1.25,-0.40".
		/// </summary>
		public static Template SetSyn2ZeroDepthTemplate()
		{
			return new Template(new SynZeroPressureRO())
			{
				TemplateName = "Mag Array Depth Zero Set response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#dzro,.*,\d,[-+]?[0-9]+\.?[0-9]*,[-+]?[0-9]+\.?[0-9]*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsSet", "bool", false),
					new TemplateField("Voltage", "double", false),
					new TemplateField("Depth", "double", false),
				}
			};
		}

		/// <summary>
		/// Stops after Power, so it takes five fields such as "#stat,2,24.1,150,3.6". The
		/// eight-field Syn1 status line with GPS details does not match this end-anchored pattern.
		/// </summary>
		private static Template SetSyn2StatusTemplate()
		{
			return new Template(new SynStatusRO())
			{
				TemplateName = "SYN 2 Mag Status Response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#stat,\d*,[-+]?[0-9]+\.?[0-9]*,\d*,[-+]?[0-9]+\.?[0-9]*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("Voltage", typeof(double).ToString(), false),
					new TemplateField("Current", typeof(double).ToString(), false),
					new TemplateField("Power", typeof(double).ToString(), false)
				}

			};
		}

		#endregion

	}
}
