/*
 * Model for an attitude display, linked to its view, with tilt-sensor and reading-count settings.
 */
namespace ELREVEX.Views.Attitude
{
    public interface IAttitudePresentationModel
    {
        IAttitudeView View { get; set; }

        bool HasTiltSensor { get; set; }
        int ReadingsToUseForAttitudeIndicator { get; set; }

        void Show();
    }
}
