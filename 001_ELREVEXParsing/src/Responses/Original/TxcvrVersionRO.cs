/*
 * Turns the transceiver firmware version text into a Version, passing every other field to the
 * base loader.
 */
using System;
using ELREVEX.Infrastructure;


namespace ELREVEX.Parsing.Responses.Original
{
    public class TxcvrVersionRO : DeviceRO, IDeviceRO
    {
        #region Properties
        public Version Version { get; set; }
        #endregion

        #region Initialization
        public TxcvrVersionRO ()
        {
            ResponseName = GetType().Name;
        }
        #endregion

        #region "IDeviceRO Interface"
        public override void Load (ResponseField r)
        {
            if (r.FieldName == "TxcvrVersion")
            {
                Version ver;
                if( Version.TryParse( r.StringValue, out ver ) )
                {
                    // Inside the range above MinSsiTxcvr and up to MaxSsiTxcvr, the text gets a
                    // "0." prefix, so a reply "1.2" becomes 0.1.2. Outside it, only major and
                    // minor are kept, so "3.4.5" becomes 3.4.0.
                    if (ver > FirmwareVersions.MinSsiTxcvr && ver <= FirmwareVersions.MaxSsiTxcvr)
                    {
                        Version = new Version("0." + r.StringValue);
                    }
                    else
                    {
                        Version = new Version(ver.Major, ver.Minor, 0);
                    }

                }
                else
                {
                    // Unparsable text gives 0.0 rather than leaving Version null.
                    Version = new Version( 0, 0);
                }

                return;
            }

            base.Load(r);
        }
        #endregion
    }
}
