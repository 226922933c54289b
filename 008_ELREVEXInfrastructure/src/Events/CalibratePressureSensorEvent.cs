namespace ELREVEX.Infrastructure.Events
{
    public class CalibratePressureSensorEvent : Prism.Events.PubSubEvent<CalibratePressureSensorEventArgs>
    {
        // Nothing, just here to make the event bus trigger.
    }

    public class CalibratePressureSensorEventArgs
    {
        /// <summary>
        /// An empty string means no option was chosen; subscribers read the text as given.
        /// </summary>
        public string CalibratePressureOption = string.Empty;
    }
}
