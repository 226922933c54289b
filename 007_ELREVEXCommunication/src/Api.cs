using ELREVEX.Parsing;
using ELREVEX.Parsing.Templates;

namespace ELREVEX.Communication
{
    using Infrastructure.Mag;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Native compiled Communication messaging for MELVAZO
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Id}")]
    public class Api
    {

        /// <summary>
        /// Private, so the static instances below are the whole catalogue; Name and Description are
        /// not set here and stay null unless assigned later.
        /// </summary>
        private Api(string id, Protocol protocol, List<Template> templates, string commanderName, string responderName, bool isMultiPort = false)
        {
            Id = id;
            Protocol = protocol;
            Templates = templates;
            CommanderName = commanderName;
            ResponderName = responderName;
            IsMultiPort = isMultiPort;

        }

        /// <summary>
        /// internal identifier of this MAG Api
        /// </summary>
        public string          Id { get; set; }

        /// <summary>
        /// name of this MAG Api
        /// </summary>
        public string          Name { get; set; }

        /// <summary>
        /// description of this MAG Api
        /// </summary>
        public string          Description { get; set; }

        /// <summary>
        /// MAG Protocol version of this MAG Api
        /// </summary>
        public Protocol        Protocol { get; set; }

        /// <summary>
        /// True only for Syn2Mp; GetApi requires an exact match on this flag.
        /// </summary>
        public bool            IsMultiPort { get; set; }

        /// <summary>
        /// messaging templates of this MAG Api
        /// </summary>
        public List<Template>  Templates { get; }
        
        /// <summary>
        /// Handler names are kept as text and are not checked here; several transceiver versions
        /// share TxcvrSynResponder.
        /// </summary>
        public string          CommanderName { get; }
        public string          ResponderName { get; }

        /// <summary>
        /// Returns the first entry matching both protocol and port mode, so the order in ApiList
        /// decides between duplicates. An unmatched pair falls back to Original, not to the
        /// single-port entry of the same protocol; asking multi-port for Synapse1 yields Original.
        /// </summary>
        public static Api GetApi(Protocol protocol, bool isMultiPort = false)
        {
            return ApiList.FirstOrDefault(api => api.Protocol == protocol && api.IsMultiPort == isMultiPort) ?? Original;
        }
        /// <summary>
        /// Matches on Protocol.Id only, unlike GetApi. Unknown ids fall back to TxcvrOriginal,
        /// whose template list is empty, as is TxcvrNull's.
        /// </summary>
        public static Api GetTxcvrApi(Protocol protocol)
        {
            return TxcvrApiList.FirstOrDefault(a => a.Protocol.Id == protocol.Id) ?? TxcvrOriginal;
        }

        /// <summary>
        /// determines whether MAG and TXR protocols are compatible
        /// </summary>
        public static bool IsCompatible(Protocol magProtocol, Protocol txcvrProtocol)
        {
            
            // Synapse 2 is backwards compatible to TXCVR Synapse 1, but MELVAZO must use Parameter Down message instead of Order
            //           is backwards compatible to TXCVR Syn 2 if IDN of MAG Config is 0, and MELVAZO must use Config Start message instead of Sample Start
            //           is backwards compatible to TXCVR Null (MAG-ONLY Test == true)
            if (magProtocol == Protocols.Synapse2 && (txcvrProtocol.Version <  Protocols.TxcvrSyn2.Version && txcvrProtocol.Version > Protocols.TxcvrNull.Version))
                return false;
            else if (magProtocol == Protocols.Synapse1 && (txcvrProtocol.Version <  Protocols.TxcvrSyn1.Version))
                return false;

            // Any MAG protocol other than Synapse1 and Synapse2 is reported compatible with every
            // transceiver. For Synapse2 only versions strictly between TxcvrNull and TxcvrSyn2 are
            // refused, so TxcvrNull itself, anything below it and TxcvrSyn2 or above pass.
            // Synapse1 refuses only versions below TxcvrSyn1.
            return true;
        }

        /// <summary>
        /// the current OPM Api version
        /// </summary>
        public static Api Original       = new Api("Original",      Protocols.Original,      MagTemplateList.GetTemplates(Protocols.Original),        "MagCommander",        "MagResponder"        );

        /// <summary>
        /// the OPM Synapse 1 Api version (Initial OPM Synapse Api -- does not support MAG Parameter data or Groundline Test)
        /// </summary>
        public static Api Syn1           = new Api("Syn1",          Protocols.Synapse1,      MagSyn1TemplateList.GetTemplates(Protocols.Synapse1),    "MagSyn1Commander",    "MagSyn1Responder"    );

        /// <summary>
        /// the final OPM Synapse 2 Api version
        /// </summary>
        public static Api Syn2           = new Api("Syn2",          Protocols.Synapse2,      MagSyn2TemplateList.GetTemplates(Protocols.Synapse2),    "MagSyn2Commander",    "MagSyn2Responder"       );
        /// <summary>
        /// Shares Protocol and templates with Syn2 and differs only in responder and IsMultiPort,
        /// so GetApi tells the two apart by the isMultiPort flag alone. All four entries must stay
        /// declared above ApiList, because static fields initialize in text order and a later
        /// declaration would be added to the list as null.
        /// </summary>
        public static Api Syn2Mp         = new Api("Syn2Mp",        Protocols.Synapse2,      MagSyn2TemplateList.GetTemplates(Protocols.Synapse2),    "MagSyn2Commander",    "MagSyn2MpResponder",    true );
        
        /// <summary>
        /// all of the local (client-side) Mag Api versions which are available
        /// </summary>
        public static List<Api> ApiList   = new () { Original,
                                                     Syn1,
                                                     Syn2,
                                                     Syn2Mp
        };


        /// <summary>
        /// the NETWORK-LESS version of OPM's TXCVR:  allowing a single OPM to break out data collection into a secondary module running the TXCVR communications
        /// </summary>
        public static Api TxcvrNull                = new Api("TxcvrNull",     Protocols.TxcvrNull,     new (),                                                  "TxcvrNullCommander",  "NullResponder"       );

        /// <summary>
        /// the original TXCVR api version (used with MAG Original version only)
        /// </summary>
        public static Api TxcvrOriginal            = new Api("TxcvrOriginal", Protocols.TxcvrOriginal, new (),                                                  "TxcvrCommander",      "TxcvrResponder"      );

        /// <summary>
        /// the initial TXCVR Synapse version (originally developed to support MAG Synapse Version 1)
        /// </summary>
        public static Api TxcvrSyn1                = new Api("TxcvrSyn1",     Protocols.TxcvrSyn1,     TxcvrSyn1TemplateList.GetTemplates(Protocols.TxcvrSyn1), "TxcvrSyn1Commander", "TxcvrSynResponder"    );

        /// <summary>
        /// the OPM feature-complete TXCVR Synapse Version 2 API
        /// </summary>
        public static Api TxcvrSyn2                = new Api("TxcvrSyn2",     Protocols.TxcvrSyn2,     TxcvrSyn2TemplateList.GetTemplates(Protocols.TxcvrSyn2), "TxcvrSyn2Commander", "TxcvrSynResponder"    );

        /// <summary>
        /// the list of all TXCVR Api versions which are available
        /// </summary>
        public static List<Api> TxcvrApiList       = new ()                { TxcvrNull,
                                                                             TxcvrOriginal,
                                                                             TxcvrSyn1,
                                                                             TxcvrSyn2
        };
    }

}
