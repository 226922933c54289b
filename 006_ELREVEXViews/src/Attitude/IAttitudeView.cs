/*
 * View for the attitude display; pitch and roll are pushed in as doubles.
 */
namespace ELREVEX.Views.Attitude
{
    public interface IAttitudeView
    {
        IAttitudePresentationModel Model { get; set; }

        void UpdatePitch(double pitch);
        void UpdateRoll(double roll);
    }
}
