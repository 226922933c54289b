/*
 * Manages licensing through a QLM license validator held in static fields, so every Licence
 * instance shares one validator, one settings path and one permission list. The constructor calls
 * Initialize, which builds the validator once. Validate checks the stored license, grants features
 * on success and publishes LicenseStatusChangedEvent. Information calls Validate before reporting
 * status text, Activate stores or obtains keys on a separate validator, and Release returns the
 * license and clears permissions.
 */
using ELREVEX.Infrastructure.Events;
using Prism.Events;
using QlmLicenseLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ELREVEX.Infrastructure.Licensing
{
    public class Licence : ILicence
    {
        /// <summary>
        /// Static, set by the first Initialize and shared by all instances; Permissions is replaced
        /// whole by AllowAllPermissions rather than edited.
        /// </summary>
        protected static string settingsFile;
        protected static QLM.ILicenseValidator licenseValidator;
        protected static List<LicenceFeature> Permissions;

        public IEventAggregator EventAggregator { get; }

        public Licence(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;

            // Sets the static validator and list that Validate, Information, Release and
            // HasPermission read.
            Initialize();
        }

        public string Information()
        {
            if(licenseValidator?.QlmLicenseObject == null)
            {
                return "Could not verify license";
            }

            var message = "";
            // Validate publishes the status event and may grant permissions, so asking for this
            // text has those side effects; on failure its message is returned.
            if(!Validate(ref message))
            {
                return message;
            }

            var daysLeft = licenseValidator.QlmLicenseObject.DaysLeft;
            var expiryDate = licenseValidator.QlmLicenseObject.ExpiryDate;
            var maxDaysOff = licenseValidator.QlmLicenseObject.MaxDaysOffline;
            var isTmrEnabled = licenseValidator.QlmLicenseObject.MaxDaysOfflineTimerEnabled;
            var productName = licenseValidator.QlmLicenseObject.ProductName;
            var status = licenseValidator.QlmLicenseObject.GetStatus();

            // Flags are tested in this order, so a permanent license is reported as such even when
            // its expiry fields would count as expired.
            if ((status & ELicenseStatus.tKeyInvalid) != 0)
            {
                return productName + " does not have a valid key.";
            }

            if ((status & ELicenseStatus.tPermanent) != 0)
            {
                return productName + " is permanently licensed.";
            }

            // Counts as expired when the flag is set, no days remain, or the expiry date is
            // earlier than now in UTC.
            if ((status & ELicenseStatus.tKeyExpired) != 0 || daysLeft == 0 || expiryDate < DateTime.UtcNow)
            {
                return $"{productName} license has expired. {expiryDate}";
            }

            if ((status & ELicenseStatus.tKeyDeactivated) != 0)
            {
                return productName + " license key is deactivated.";
            }

            // Only the ends of each key are shown: ABCDEFGHIJ becomes ABCD... GHIJ, ABCDEF becomes
            // ABCD... CDEF, and blank or shorter keys show Unknown.
            var activationKey = (string.IsNullOrWhiteSpace(licenseValidator?.ActivationKey) || licenseValidator?.ActivationKey.Length < 6) ? "Unknown" 
                : licenseValidator.ActivationKey.Substring(0, 4) + "... " + licenseValidator.ActivationKey.Substring(licenseValidator.ActivationKey.Length - 4);
            var computerKey = (string.IsNullOrWhiteSpace(licenseValidator?.ComputerKey) || licenseValidator?.ComputerKey.Length < 6) ? "Unknown"
                : licenseValidator.ComputerKey.Substring(0, 4) + "... " + licenseValidator.ComputerKey.Substring(licenseValidator.ComputerKey.Length - 4);

            return $"Expiry: {expiryDate:dd-MMM-yyyy} in {daysLeft} days.\nActivation Key: {activationKey}\nComputer Key: {computerKey}";
        }

        public string Release()
        {
            var lv = licenseValidator;
            var hw = new QlmHardware();
            // Virtual machines use the SMBIOS UUID and physical machines the first network adapter
            // MAC, the same split used for the binding flags in Activate and Validate.
            var fingerPrint = hw.RunningOnVM() ? hw.GetSMBiosUUID() : hw.GetFirstMACAddress(true);
            lv.QlmLicenseObject.ReleaseLicense(lv.QlmLicenseObject.DefaultWebServiceUrl, lv.ActivationKey, fingerPrint, out var message);
            lv.QlmLicenseObject.DeleteAllKeys();
            // After this, HasPermission returns false for every feature until a later Validate
            // succeeds.
            Permissions.Clear();

            // publish licence status changed event
            EventAggregator.GetEvent<LicenseStatusChangedEvent>().Publish(new LicenseStatusChangedEventArgs(NeedsActivation, false, message));

            return message;
        }

        /// <summary>
        /// Works on a new validator, not the static one. It neither publishes the status event nor
        /// changes permissions. Exceptions are shown in a message box and swallowed.
        /// </summary>
        public void Activate(string activationKey, string computerKey, ref string licenseMessage)
        {
            try
            {
                var needsActivation = true;
                var lv = new QLM.LicenseValidator();
                var computerInfo = "";
                var hw = new QlmHardware();
                var isVM = hw.RunningOnVM();
                var fingerPrint = isVM ? hw.GetSMBiosUUID() : hw.GetFirstMACAddress(true);
                var flags = isVM ? ELicenseBinding.tUseFirstHDSerialAndVM : ELicenseBinding.tUseFirstNICMAC;

                // A supplied computer key is stored straight away without validation. A null key
                // also takes this branch, because only the empty string is tested.
                if (computerKey != "")
                {
                    lv.QlmLicenseObject.StoreKeys(activationKey, computerKey);
                }
                else if (!lv.ValidateLicense(activationKey, computerKey, ref fingerPrint, flags, ref needsActivation, ref computerInfo))
                {
                    if (needsActivation)
                    {
                        lv.QlmLicenseObject.ActivateLicense(string.Empty, activationKey, fingerPrint, System.Environment.MachineName, "5.0.00", string.Empty, out var licenseDetails);
                        ILicenseInfo licenceInfo = new LicenseInfo();

                        // The returned computer key is stored, and licenseMessage is set, only on
                        // this path; a failed parse stores nothing.
                        if (lv.QlmLicenseObject.ParseResults(licenseDetails, out licenceInfo, out licenseMessage))
                        {
                            lv.QlmLicenseObject.StoreKeys(activationKey, licenceInfo.ComputerKey);
                        }
                    }
                }
            } catch (Exception ex)
            {
                MessageBox.Show("An exception occurred when attempting to validate license.\n" + ex.Message, "License exception.");
            }
        }

        /// <summary>
        /// Static and written only by Validate, so Release publishes whatever the last validation
        /// reported.
        /// </summary>
        public static bool NeedsActivation { get; set; }

        /// <summary>
        /// Returns true only when startup validation succeeds. An exception yields false without
        /// publishing the event or changing NeedsActivation.
        /// </summary>
        public bool Validate(ref string msg)
        {
            var retVal = false;
            try
            {
                var lv = licenseValidator;
                var needsActivation = true;
                var qlmHardware = new QlmHardware();
                var flags = (qlmHardware.RunningOnVM()) ? ELicenseBinding.tUseFirstHDSerialAndVM
                    : ELicenseBinding.tUseFirstNICMAC;

                // A failed check does not clear permissions, so features granted by an earlier
                // success stay granted.
                if (lv.ValidateLicenseAtStartup(flags, ref needsActivation, ref msg))
                {
                    AllowAllPermissions();
                    retVal = true;
                }

                NeedsActivation = needsActivation;

                // publish licence status changed event
                EventAggregator.GetEvent<LicenseStatusChangedEvent>().Publish(new LicenseStatusChangedEventArgs(NeedsActivation, retVal, msg));
            }
            catch(Exception ex)
            {
                MessageBox.Show("An exception occurred when attempting to validate license.\n" + ex.Message, "License exception.");
            }

            return retVal;
        }

        public void Initialize()
        {
            // The null check on the static validator makes every call after the first return at
            // once, whichever instance makes it.
            if (licenseValidator != null)
                return;

            // Initialize the SettingsFile property with the local settings file
            settingsFile = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "Licensing",
                    "BOB Analytic Module 1.0.lw.xml");

            // The list exists before any validation, so HasPermission has something to search and
            // returns false.
            Permissions = new List<LicenceFeature>();

            // Instantiate object that will manage the licensing
            licenseValidator = new QLM.LicenseValidator(settingsFile);
        }

        private void AllowAllPermissions()
        {
            Permissions = new List<LicenceFeature>()
            {
                LicenceFeature.TargetAnalysis, 
                LicenceFeature.SurfacePlot,
                LicenceFeature.TargetMarkers,
                LicenceFeature.HeadingBias,
                LicenceFeature.Smoothing
            };
        }

        /// <summary>
        /// Contains uses default equality, and LicenceFeature does not override Equals, so only the
        /// shared static instances match; a new LicenceFeature("SurfacePlot") would not.
        /// </summary>
        public bool HasPermission(LicenceFeature feature)
        {
            return Permissions.Contains(feature);
        }
    }

     /// <summary>
     /// Feature tokens are compared by reference; the name only serves ToString.
     /// </summary>
     public class LicenceFeature
    {
        private readonly string _name;
        public LicenceFeature(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }

        public static LicenceFeature SurfacePlot = new LicenceFeature("SurfacePlot");
        public static LicenceFeature TargetAnalysis = new LicenceFeature("TargetAnalysis");
        public static LicenceFeature TargetMarkers = new LicenceFeature("TargetMarkers");
        public static LicenceFeature HeadingBias = new LicenceFeature("HeadingBias");
        public static LicenceFeature Smoothing = new LicenceFeature("Smoothing");
    }
}
