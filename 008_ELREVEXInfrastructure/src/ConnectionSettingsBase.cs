/*
 * Holds the connection-argument setting and change notification shared by the connection settings
 * subclasses; properties read and write the settings store on every access instead of caching, and
 * each change publishes AppSettingChangedEvent.
 */
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure.Events;
using Prism.Events;

namespace ELREVEX.Infrastructure
{
    public abstract class ConnectionSettingsBase
    {
        /// <summary>
        /// Separate from AppSettings.EventAggregator; when unset, PublishSettingChanged skips
        /// publishing.
        /// </summary>
        public static IEventAggregator EventAggregator { get; set; }

        public static string DefaultConnectionArgs
        {
            get => Utils.SafeGetAppSetting(nameof(DefaultConnectionArgs),
                "language=English; pooling=true; integrated security=true; encrypt=false");
            set
            {
                Utils.SaveAppSetting(nameof(DefaultConnectionArgs), value);
                PublishSettingChanged(nameof(DefaultConnectionArgs));
            }
        }

        protected static void PublishSettingChanged([CallerMemberName]string settingName=null)
        {
            EventAggregator?.GetEvent<AppSettingChangedEvent>()
                .Publish(new System.ComponentModel.PropertyChangedEventArgs(settingName));
        }
    }
}
