/*
 * Builds the templates used to recognise and split the Syn1 mag-array reply lines. Each Set*
 * method returns a new Template bound to a response object. That Template carries an identifying
 * regular expression, either a delimiter set or start/end markers, and an ordered list of typed
 * fields. GetTemplates gathers these, adds the original Mag templates and several Syn2 and
 * transceiver templates, then assigns the caller's Protocol to every one. Because every call
 * creates new Template objects, changing one instance, as GetTemplates does with the id template,
 * does not affect any other list.
 */
using System;
using System.Collections.Generic;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Responses.Transceiver;

namespace ELREVEX.Parsing.Templates
{
	public class MagSyn1TemplateList
	{
		public static List<Template> GetTemplates(Protocol protocol)
		{
			// The #clst template is registered twice. This copy has checksum handling turned off,
			// while the plain SetIdResponseTemplate() entry below keeps HasChecksum true, so
			// node-id lists are described both with and without a trailing checksum. Changing this
			// instance touches no other entry because each factory call builds a new object.
			var idResponse = SetIdResponseTemplate();
			idResponse.HasChecksum = false;
			var templates = new List<Template>
			{
				SetAltimeterResponseTemplate(),
				SetClearMasterResponseTemplate(),
				SetConsResponseTemplate(),
				SetDataFormatResponseTemplate(),
				SetGetMasterResponseTemplate(),
				SetIdResponseTemplate(),
				idResponse,
				SetIsMasterResponseTemplate(),
				SetLeakResponseTemplate(),
				SetLedResponseTemplate(),
				SetNodeTerminatedResponseTemplate(),
				SetPowerResponseTemplate(),
				SetReadingTemplate(),
				SetSampleRateFromTerminalTemplate(),
				SetSampleRateResponseTemplate(),
				SetStatusResponseTemplate(),
				SetSyn1TimeTemplate(),
				SetZeroDepthResponseTemplate(),
				SetMagStatusTemplate(),

			};
			// These templates are added after the Syn1 set: the original Mag templates plus
			// version and time templates of other dialects. A Syn1 list therefore also holds
			// templates for Syn2-style #fver and #time lines.
			templates.AddRange(MagTemplateList.GetOriginalTemplates());
			templates.Add(MagSyn2TemplateList.SetSyn2VersionResponseTemplate());
			templates.Add(MagSyn2TemplateList.SetSyn2TimeTemplate());
			templates.Add(SetVersionResponseTemplate());
			templates.Add(TxcvrSyn2TemplateList.SetSyn2TxcvrVersionResponseTemplate());
			templates.Add(MagTemplateList.SetTxcvrVersionTemplate());
			templates.Add(TxcvrSyn1TemplateList.SetSyn1VersionResponseTemplate());



			// Protocol is assigned only after all templates exist, including those taken from the
			// other lists, so every returned template carries the caller's protocol whatever its
			// factory set.
			foreach (var template in templates)
			{
				template.Protocol = protocol;
			}

			return templates;
		}

		/// <summary>
		/// Reads a free-text status line such as "3: Output 24.0V 150mA 3.6W" without delimiters.
		/// Each value is bracketed by start and end markers, and the end marker of one field is the
		/// start marker of the next: "V." ends voltage and starts amperage, and "mA." ends amperage
		/// and starts wattage. Amperage is typed int, while voltage and wattage are double.
		/// </summary>
		private static Template SetMagStatusTemplate()
		{
			return new Template(new ScanSensorsRO())
			{
				TemplateName = "Syn1 Mag Status",
				IdentifyingPattern = @"^\d*\: Output (.*)V(.*)mA(.*)W.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField
					{
						IsFixedLength = false,
						StartString = "Output ",
						EndString = "V.",
						ResponseField = new ResponseField("Voltage", "double", "")
					},
					new TemplateField
					{
						IsFixedLength = false,
						StartString = "V.",
						EndString = "mA.",
						ResponseField = new ResponseField("Amperage", "int", "")
					},
					new TemplateField
					{
						IsFixedLength = false,
						StartString = "mA.",
						EndString = "W",
						ResponseField = new ResponseField("Wattage", "double", "")
					}
				}
			};
		}

		/// <summary>
		/// The pattern requires exactly eight comma-separated fields, matching the eight fields
		/// below in order; the signed-decimal groups sit where Voltage and Power go. Because of the
		/// end anchor, a five-field #stat line does not match here, which keeps it apart from the
		/// Syn2 status template.
		/// </summary>
		private static Template SetStatusResponseTemplate()
		{
			return new Template(new SynPowerAndGpsStatusRO())

			{
				TemplateName = "SYN Power and GPS Status",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#stat,\d*,[-+]?[0-9]+\.?[0-9]*,\d*,[-+]?[0-9]+\.?[0-9]*,\d*,\d*,\d*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("Voltage", typeof(double).ToString(), false),
					new TemplateField("Current", typeof(double).ToString(), false),
					new TemplateField("Power", typeof(double).ToString(), false),
					new TemplateField("HasGps", typeof(bool).ToString(), false),
					new TemplateField("HasLock", typeof(bool).ToString(), false),
					new TemplateField("SyncPrecision", typeof(int).ToString(), false)
				}
			};
		}

		/// <summary>
		/// Syn1 #fver allows digits only in the version field. "#fver,3,12,ab" matches this
		/// pattern. "#fver,3,1.2.3,ab,2.0.0" fails here on the dots and instead matches the Syn2
		/// version template that GetTemplates also registers.
		/// </summary>
		public static Template SetVersionResponseTemplate()
		{
			return new Template(new SynVersionRO())
			{
				TemplateName = "SYN1 Version Response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#fver,\d*,\d*,.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("FirmwareVersion", typeof(string).ToString(), false),
					new TemplateField("FirmwareChecksum", typeof(string).ToString(), false)
				}
			};
		}

		/// <summary>
		/// Differs from the Syn2 #time template by the single-digit SyncStatus field between the
		/// node id and the time. The Time field is typed DateTime and takes the text after the
		/// third comma.
		/// </summary>
		private static Template SetSyn1TimeTemplate()
		{
			return new Template(new SynTimeRO())
			{
				TemplateName = "SYN 1.4 Time Template",
				IsDelimited = true,
				HasChecksum = false,
				ChecksumStart = 0,
				IdentifyingPattern = @"^\#time,\d*,\d,\d*[./]\d*/\d*:\d*:\d*\.\d$",
				FieldDelimiters = new[] { "," },
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("SyncStatus", typeof(string).ToString(), false),
					new TemplateField("Time", typeof(DateTime).ToString(), false)
				}
			};
		}

		/// <summary>
		/// Anchored only at the start, so any line beginning "#cant," passes the pattern whatever
		/// follows. The fields read the node id and an on/off flag.
		/// </summary>
		public static Template SetNodeTerminatedResponseTemplate()
		{
			return new Template(new SynNodeTerminatedRO())
			{
				TemplateName = "Node terminated response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cant,",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("IsOn", typeof(bool).ToString(), false)
				}
			};
		}

		/// <summary>
		/// The final field must be exactly one character, as in "#dzro,2,1". The longer Syn2 reply
		/// with voltage and depth is described by SetSyn2ZeroDepthTemplate instead.
		/// </summary>
		public static Template SetZeroDepthResponseTemplate()
		{
			return new Template(new SynZeroPressureRO())
			{
				TemplateName = "Mag Array Depth Zero Set response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#dzro,\d*,.$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsSet", "bool", false)
				}
			};
		}

		/// <summary>
		/// Only two fields are read: the sentence name and a rate made of digits, e.g. "#smpl,10".
		/// There is no node id, unlike the Syn2 #smpl reply.
		/// </summary>
		public static Template SetSampleRateResponseTemplate()
		{
			return new Template(new SynSampleRateRO())
			{
				TemplateName = "Mag Array Sample Rate response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#smpl,\d*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("Rate", "double", false)
				}
			};
		}

		/// <summary>
		/// Describes plain-text terminal echoes rather than #-sentences, e.g. "Set mag to 10Hz" or
		/// "Setting Rb to 10Hz/20Hz". The lead-in phrases and "/" act as the delimiters. The second
		/// rate after "/" is optional in both the pattern and the field list. This template shares
		/// its TemplateName with the #smpl template.
		/// </summary>
		public static Template SetSampleRateFromTerminalTemplate()
		{
			return new Template(new SynTerminalSampleRateRO())
			{
				TemplateName = "Mag Array Sample Rate response",
				IsDelimited = true,
				FieldDelimiters = new[] { "Setting Rb to ", "Set mag to ", "/" },
				IdentifyingPattern = "^((Setting Rb to)|(Set mag to)) (\\d*Hz)(\\/\\d*Hz)?$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("Placeholder", "string", false),
					new TemplateField("RateString", "string", false),
					new TemplateField("RateString", "string", false){IsOptional = true},
				}
			};
		}

		/// <summary>
		/// The pattern accepts anything after "#leak". Id1 is required and Id2 to Id16 are
		/// optional, so up to sixteen ids follow the sentence name. No checksum is expected.
		/// </summary>
		public static Template SetLeakResponseTemplate()
		{
			return new Template(new SynLeakRO())
			{
				TemplateName = "Mag Array leak response",
				IsDelimited = true,
				HasChecksum = false,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#leak.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("Id1", "string", false),
					new TemplateField("Id2", "string", false){IsOptional = true},
					new TemplateField("Id3", "string", false){IsOptional = true},
					new TemplateField("Id4", "string", false){IsOptional = true},
					new TemplateField("Id5", "string", false){IsOptional = true},
					new TemplateField("Id6", "string", false){IsOptional = true},
					new TemplateField("Id7", "string", false){IsOptional = true},
					new TemplateField("Id8", "string", false){IsOptional = true},
					new TemplateField("Id9", "string", false){IsOptional = true},
					new TemplateField("Id10", "string", false){IsOptional = true},
					new TemplateField("Id11", "string", false){IsOptional = true},
					new TemplateField("Id12", "string", false){IsOptional = true},
					new TemplateField("Id13", "string", false){IsOptional = true},
					new TemplateField("Id14", "string", false){IsOptional = true},
					new TemplateField("Id15", "string", false){IsOptional = true},
					new TemplateField("Id16", "string", false){IsOptional = true},
				}
			};
		}

		/// <summary>
		/// The third field, read as IsOn, is left unconstrained by the pattern. The node id must be
		/// digits.
		/// </summary>
		public static Template SetLedResponseTemplate()
		{
			return new Template(new SynSetLedRO())
			{
				TemplateName = "Mag Array Led set response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#sled,\d*,.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsOn", "bool", false),
				}
			};
		}

		/// <summary>
		/// Syn1 power replies start with "#rmag,". The Syn2 list uses "#pwrt," for the same
		/// SynPowerRO response. Only the prefix is checked, so trailing fields are not validated by
		/// the pattern.
		/// </summary>
		private static Template SetPowerResponseTemplate()
		{
			return new Template(new SynPowerRO())
			{
				TemplateName = "Sensor power status response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#rmag,",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", typeof(string).ToString(), false),
					new TemplateField("NodeId", typeof(string).ToString(), false),
					new TemplateField("IsOn", typeof(bool).ToString(), false),
				}
			};
		}

		/// <summary>
		/// Unlike most replies here, the second field is read as a serial number rather than a node
		/// id. The enabled sensors come in the third field as text.
		/// </summary>
		public static Template SetConsResponseTemplate()
		{
			return new Template(new SynConsRO())
			{
				TemplateName = "Mag Array configure sensor response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cons,\d*,.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("SerialNumber", "string", false),
					new TemplateField("EnabledSensors", "string", false),

				}
			};
		}

		/// <summary>
		/// The pattern needs at least four comma-separated fields after the anchor. IsPresent and
		/// IsSet are read from the third and fourth.
		/// </summary>
		public static Template SetAltimeterResponseTemplate()
		{
			return new Template(new SynSetSensorRO())
			{
				TemplateName = "Mag Array Alt set response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#alts,\d*,.*,.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsPresent", "bool", false),
					new TemplateField("IsSet", "bool", false)
				}
			};
		}

		/// <summary>
		/// Exactly three fields with a single-digit flag, e.g. "#cmds,5,1". The four-field form
		/// with IsSetAfterBoot belongs to SetSyn2IsMasterResponseTemplate and fails this
		/// end-anchored pattern.
		/// </summary>
		public static Template SetIsMasterResponseTemplate()
		{
			return new Template(new SynIsMasterRO())
			{

				TemplateName = "Mag Array is master set response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cmds,\d*,\d$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("IsOn", "bool", false),
				}
			};
		}

		/// <summary>
		/// The end anchor rejects anything after the node id, so only two-field lines such as
		/// "#cnsn,4" fit.
		/// </summary>
		public static Template SetGetMasterResponseTemplate()
		{
			return new Template(new SynGetMasterRO())
			{
				TemplateName = "Mag Array master get response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cnsn,\d*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
				}
			};
		}

		/// <summary>
		/// FormatId is parsed as an int from the third field, whose text the pattern does not
		/// restrict.
		/// </summary>
		public static Template SetDataFormatResponseTemplate()
		{
			return new Template(new SynDataFormatRO())
			{
				TemplateName = "Mag Array Data Format response",
				IsDelimited = true,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#data,\d*,.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("NodeId", "string", false),
					new TemplateField("FormatId", "int", false),
				}
			};
		}

		/// <summary>
		/// Both "," and "*" are delimiters. A line such as "#clst,1,2,A,B*3F" therefore divides
		/// into SentenceName, FormatId 1, Count 2, Id1 A, Id2 B and Checksum 3F. Ids after Id1 and
		/// the checksum are optional, allowing one to sixteen ids with or without a checksum.
		/// GetTemplates also registers a copy with HasChecksum turned off.
		/// </summary>
		public static Template SetIdResponseTemplate()
		{
			const string IdDelim = ",";
			return new Template(new SynNodeListRO())
			{
				TemplateName = "Mag Array node id response",
				IsDelimited = true,
				HasChecksum = true,
				ChecksumStart = 0,
				FieldDelimiters = new[] { IdDelim, "*" },
				IdentifyingPattern = @"^\#clst.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("FormatId", "int", false),
					new TemplateField("Count", "int", false),
					new TemplateField("Id1", "string", false),
					new TemplateField("Id2", "string", false){IsOptional = true},
					new TemplateField("Id3", "string", false){IsOptional = true},
					new TemplateField("Id4", "string", false){IsOptional = true},
					new TemplateField("Id5", "string", false){IsOptional = true},
					new TemplateField("Id6", "string", false){IsOptional = true},
					new TemplateField("Id7", "string", false){IsOptional = true},
					new TemplateField("Id8", "string", false){IsOptional = true},
					new TemplateField("Id9", "string", false){IsOptional = true},
					new TemplateField("Id10", "string", false){IsOptional = true},
					new TemplateField("Id11", "string", false){IsOptional = true},
					new TemplateField("Id12", "string", false){IsOptional = true},
					new TemplateField("Id13", "string", false){IsOptional = true},
					new TemplateField("Id14", "string", false){IsOptional = true},
					new TemplateField("Id15", "string", false){IsOptional = true},
					new TemplateField("Id16", "string", false){IsOptional = true},
					new TemplateField("Checksum", "String", false){ StartString = @"\*", EndString = "$", IsOptional = true}

				}
			};
		}

		/// <summary>
		/// The pattern accepts any text after "#cmdx" and no checksum is expected. Success is kept
		/// as a string rather than converted to bool.
		/// </summary>
		public static Template SetClearMasterResponseTemplate()
		{
			return new Template(new SynClearMasterRO())
			{
				TemplateName = "Mag Array clear master response",
				IsDelimited = true,
				HasChecksum = false,
				FieldDelimiters = new[] { "," },
				IdentifyingPattern = @"^\#cmdx.*$",
				TemplateFields = new List<TemplateField>
				{
					new TemplateField("SentenceName", "string", false),
					new TemplateField("Success", "string", false),
				}
			};
		}

		/// <summary>
		/// Same layout as SetReadingTemplate but without the trailing "*xx". The pattern forbids
		/// "*" in the readings, and Line runs to the end of the line.
		/// </summary>
		public static Template SetMagArrayReadingTemplateNoCheckSum()
		{
			return new Template(new SynReadingRO())
			{
				TemplateName = "Mag Array Reading No Checksum",
				IsDelimited = false,
				HasChecksum = false,
				ChecksumStart = 1,
				IdentifyingPattern = @"^~(\d{6}\.\d{3})(\x20[^\*]+)+$",
				TemplateFields = new List<TemplateField>()
				{
					new TemplateField("Time", "Time", false)
					{IsFixedLength = true, FieldLength = 10, StartIndex = 1},

					new TemplateField("Line", "String", false)
					{
						StartString = @"^",
						EndString = @"$",
					},
				},
			};
		}

		/// <summary>
		/// Reading lines look like "~123456.789 12.5 -3.1*4A". Time is the 10 characters from index
		/// 1: six digits, a dot and three digits after the "~". Line spans from the start up to
		/// "*", and Checksum is the two characters after it. ChecksumStart 1 points at the first
		/// character after the "~".
		/// </summary>
		public static Template SetReadingTemplate()
		{
			return new Template(new SynReadingRO())
			{
				TemplateName = "Mag Array Reading",
				IsDelimited = false,
				HasChecksum = true,
				ChecksumStart = 1,
				IdentifyingPattern = @"^~(\d{6}\.\d{3})(\x20\S*)+(\*.{2})$",
				TemplateFields = new List<TemplateField>()
				{
					new TemplateField("Time", "Time", false)
					{IsFixedLength = true, FieldLength = 10, StartIndex = 1},

					new TemplateField("Line", "String", false)
					{
						StartString = @"^",
						EndString = @"\*",
					},

					new TemplateField("Checksum", "String", false)
					{
						StartString = @"\*",
						EndString = @"$",
					},
				},
			};
		}
	}
}
