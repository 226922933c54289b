/*
 * Describes a confirmation prompt for ModalMessageBox.Ask: an identifying Name, a window Title,
 * the prompt text and options for shushing and throttling. The predefined questions are shared
 * static instances, so their LastTimeShown and other mutable properties are the same object for
 * every caller. The shush choice is stored in UserSettings under a key built from Name, so it
 * survives restarts. IsThrottled compares LastTimeShown against ThrottleDelay, but only for
 * questions with CanThrottle set. Reset clears both the stored shush choice and the last-shown
 * time.
 */
using System;
using System.Text.RegularExpressions;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Properties;

namespace ELREVEX.Infrastructure.Dialogs
{
    public class Question
    {
        /// <summary>
        /// Name, not the static field name, feeds the settings key, so it must stay stable for a
        /// stored shush choice to be found again.
        /// </summary>
        public string Name;
        public string Title;
        public string UserPrompt;

        /// <summary>
        /// IsShushable is false here, so IsShushed always reads false and the prompt appears every
        /// time, whatever the settings hold.
        /// </summary>
        public static Question DeleteMarker = new Question
                                              {
                                                  Name = "DeleteMarker",
                                                  Title = "Delete Marker",
                                                  UserPrompt = "Okay to Delete Marker?",
                                                  IsShushable = false
                                              };

        public static Question DeleteMarkers = new Question
                                               {
                                                   Name = "DeleteMarkers",
                                                   Title = "Delete Selected Markers",
                                                   UserPrompt = "Okay to Delete Selected Markers?",
                                                   IsShushable = false
                                               };

        public static Question JoinSurveyLines = new Question
                                                 {
                                                     Name = "JoinSurveyLines",
                                                     Title = "Join Survey Lines",
                                                     UserPrompt = "Okay to Join Selected Survey Lines into one?",
                                                     IsShushable = false
                                                 };

        public static Question DeleteSurveyLine = new Question
                                                  {
                                                      Name = "DeleteSurveyLine",
                                                      Title = "Delete Survey Line",
                                                      UserPrompt = "Okay to Delete Survey Line?",
                                                      IsShushable = false
                                                  };

        public static Question DeleteSurveyLines = new Question
                                                   {
                                                       Name = "DeleteSurveyLines",
                                                       Title = "Delete Survey Lines",
                                                       UserPrompt = "Okay to Delete Survey Lines?",
                                                       IsShushable = false
                                                   };

        public static Question DeleteLaybackMarkers = new Question
                                                      {
                                                          Name = "DeleteLaybackMarkers",
                                                          Title = "Delete Layback Markers",
                                                          UserPrompt = "Okay to Delete Layback Markers?",
                                                          IsShushable = false
                                                      };

        public static Question DeleteTarget = new Question
                                              {
                                                  Name = "DeleteTarget",
                                                  Title = "Delete Target",
                                                  UserPrompt = "Okay to Delete Target?",
                                                  IsShushable = false
                                              };

        /// <summary>
        /// The two string parts join with a newline, giving a two-line prompt; this question is
        /// shushable, so the user can silence it.
        /// </summary>
        public static Question ExportLogNoSurveyLines = new Question
                                                        {
                                                            Name = "ExportLogNoSurveyLines",
                                                            Title = "Export Log (No Survey Lines)",
                                                            UserPrompt = "No Survey Lines are included." +
                                                                         "\nOkay to Export?",
                                                            IsShushable = true
                                                        };

        public static Question ExportLogNoTargets = new Question
                                                     {
                                                         Name = "ExportLogNoTargets",
                                                         Title = "Export Log (No Targets)",
                                                         UserPrompt = "No Targets are included." +
                                                                      "\nOkay to Export?",
                                                         IsShushable = true
                                                     };

        public static Question MoveMarker = new Question
                                            {
                                                Name = "MoveMarker",
                                                Title = "Move Marker",
                                                UserPrompt = "Move marker to this location?",
                                                IsShushable = true
                                            };

        public static Question MoveGeoMarker = new Question
                                               {
                                                   Name = "MoveGeoMarker",
                                                   Title = "Move Geo Marker",
                                                   UserPrompt = "Move geo marker to this location?",
                                                   IsShushable = true
                                               };

        public static Question ZeroDepthSensor = new Question
                                                 {
                                                     Name = "ZeroDepthSensor",
                                                     Title = "Zero Depth Sensor",
                                                     UserPrompt = "Do you want to set the depth sensor to zero?",
                                                     IsShushable = false
                                                 };

        /// <summary>
        /// DefaultAnswer is set to false here, overriding the property's default of true.
        /// </summary>
        public static Question PowerOnSensor = new Question
                                               {
                                                   Name = "PowerOnSensor",
                                                   Title = "Turn Sensor On",
                                                   UserPrompt = "It must be 5 seconds since you turned this off.\r\nDo you still want to turn sensor on?",
                                                   DefaultAnswer = false,
                                                   IsShushable = false
                                               };

        public static Question PowerOffSensor = new Question
                                                {
                                                    Name = "PowerOffSensor",
                                                    Title = "Turn Sensor Off",
                                                    UserPrompt = "You will have to wait 5 seconds before turning sensor back on.\r\nDo you still want to turn sensor off?",
                                                    IsShushable = false
                                                };

        /// <summary>
        /// The settings key comes from Name, so it is "BackupSurveys_IsShushed", not one built from
        /// the field name.
        /// </summary>
        public static Question BackupSurvey = new Question
                                              {
                                                  Name = "BackupSurveys",
                                                  Title = "Backup Surveys",
                                                  UserPrompt = "The selected surveys will be backed up. Continue?",
                                                  IsShushable = true
                                              };

        public static Question ApplyBaseStationData = new Question
                                                      {
                                                          Name = "ApplyBaseStationData",
                                                          Title = "Apply Base Station Data",
                                                          UserPrompt = "Do you want to apply Base Station Data now?",
                                                          IsShushable = true
                                                      };

        public static Question TurnSamplingOffToRecalcPosition = new Question
                                                                 {
                                                                     Name = "TurnSamplingOffToRecalcPosition",
                                                                     Title = "Recalculating tow-body positions",
                                                                     UserPrompt = "Sampling will be turned off. Continue?",
                                                                     IsShushable = false
                                                                 };

        public static Question RecalculateLayback = new Question
                                                    {
                                                        Name = "RecalculateLayback",
                                                        Title = "Recalculating tow-body positions",
                                                        UserPrompt = "Recalculate tow-body positions?",
                                                        IsShushable = false
                                                    };

        public static Question SendControlC = new Question
                                              {
                                                  Name = "SendControlC",
                                                  Title = "Send ^C to Mag",
                                                  UserPrompt = "Do you want to send ^C to the mag? \r\n\r\nNote: Copying from the terminal can be done via the context menu",
                                                  IsShushable = true
                                              };

        /// <summary>
        /// The only predefined question with CanThrottle set. With a 5 second delay, IsThrottled
        /// returns true while LastTimeShown.Age() is under 5 seconds.
        /// </summary>
        public static Question LogWithoutGps = new Question
                                               {
                                                   Name = "LogWithoutGps",
                                                   Title = "Warning: Sampling without GPS data",
                                                   UserPrompt = "GPS is disconnected. \nStart logging anyway?",
                                                   IsShushable = false,
                                                   CanThrottle = true,
                                                   ThrottleDelay = TimeSpan.FromSeconds(5),
                                                   DefaultAnswer = true
                                               };

        /// <summary>
        /// Starts as an empty string rather than null; HasHelp in the dialog treats empty as no
        /// help.
        /// </summary>
        public string HelpId { get; set; } = "";

        /// <summary>
        /// TimeSpan.MinValue as the default means no TimeSpan is smaller, so IsThrottled yields
        /// false until a real delay is set.
        /// </summary>
        public TimeSpan ThrottleDelay { get; set; } = TimeSpan.MinValue;

        /// <summary>
        /// DateTime.MinValue marks a question never shown; Reset puts this value back.
        /// </summary>
        public DateTime LastTimeShown { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Nullable, defaulting to true; only the PowerOnSensor instance sets it to false.
        /// </summary>
        public bool? DefaultAnswer { get; set; } = true;

        /// <summary>
        /// Three-state result: null when throttling does not apply, so callers can tell that apart
        /// from "not throttled". Otherwise it is true while the age is below ThrottleDelay. With a
        /// 5 second delay, an age of 2 s gives true and 7 s gives false.
        /// </summary>
        public bool? IsThrottled()
        {
            if (CanThrottle)
            {
                return LastTimeShown.Age() < ThrottleDelay;
            }

            return null;
        }

        private string SanitizeName(string name)
        {
            // A null or empty name is returned unchanged. A null Name then concatenates to the key
            // "_IsShushed".
            if (name.IsNullOrEmpty()) return name;

            // Every character other than an ASCII letter, digit or whitespace becomes an
            // underscore. "Export Log (No Targets)" becomes "Export Log _No Targets_", while
            // "ExportLogNoTargets" is unchanged.
            return Regex.Replace(name, "[^a-zA-Z0-9\\s]", "_");
        }

        public bool CanThrottle { get; set; }

        public bool IsShushable { get; set; }

        /// <summary>
        /// The settings key, for example "MoveMarker_IsShushed" for the MoveMarker question.
        /// </summary>
        public string IsShushedPropertyName => SanitizeName(Name) + "_IsShushed";

        public bool IsShushed
        {
            get
            {
                // Non-shushable questions never read the settings store, so a stored true has no
                // effect on them.
                if (!IsShushable) return false;

                try
                {
                    // A stored value that is not a bool raises InvalidCastException, which is
                    // caught below, leaving the question treated as not shushed.
                    if ((bool)UserSettings.Default[IsShushedPropertyName]) return true;
                }
                catch (InvalidCastException)
                {
                    // We are only interested if this value has been shushed - we don't care about exceptions
                }

                return false;
            }
            set
            {
                // The setter does not check IsShushable, so it writes to settings for any
                // question, including through Reset.
                try
                {
                    // Each assignment saves the settings at once. Any exception from writing or
                    // saving is discarded, so the caller gets no signal that the choice was not
                    // stored.
                    UserSettings.Default[IsShushedPropertyName] = value;
                    UserSettings.Default.Save();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Clears the persisted shush choice and marks the question as never shown, so throttling
        /// starts afresh.
        /// </summary>
        public void Reset()
        {
            IsShushed = false;
            LastTimeShown = DateTime.MinValue;
        }
    }
}
