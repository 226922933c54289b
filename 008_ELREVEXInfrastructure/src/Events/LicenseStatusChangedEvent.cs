/*
 * Prism event and payload reporting license state: whether activation is needed, whether the
 * license is valid, and the server's response text. All three values are get-only, fixed at
 * construction.
 */
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class LicenseStatusChangedEvent : Prism.Events.PubSubEvent<LicenseStatusChangedEventArgs>
    {
    }

    public class LicenseStatusChangedEventArgs : EventArgs
    {
        public bool NeedsActivation { get; }
        public bool IsValid { get; }
        public string ServerResponse { get; }

        public LicenseStatusChangedEventArgs(bool needsActivation, bool isValid, string serverResponse)
        {
            NeedsActivation = needsActivation;
            IsValid = isValid;
            ServerResponse = serverResponse;
        }
    }
}
