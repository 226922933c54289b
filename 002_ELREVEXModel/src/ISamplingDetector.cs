using ELREVEX.Infrastructure.Device;
using System.ComponentModel;

namespace ELREVEX.Model;

/// <summary>
/// Decides from incoming readings or an RF flag whether the instrument is sampling.
/// </summary>
public interface ISamplingDetector : INotifyPropertyChanged
{
    /// <summary>
    /// Called when port receives a new reading.
    /// </summary>
    /// <param name="sampleRate"></param>
    /// <param name="timeReceived"></param>
    bool OnReadingReceived(double sampleRate, DateTime timeReceived);

    /// <summary>
    /// Updates the IsSampling property. If the device reports mag isRfOn, use that.
    /// Otherwise, use OnReadingReceived to update IsSampling.
    /// </summary>
    void UpdateIsSampling(Boolean? isMagOn);
    /// <summary>
    /// Settable so UpdateIsSampling can apply the instrument's own RF state.
    /// </summary>
    bool IsSampling { get; set; }
    SamplingState SamplingState { get; set; }

    IDeviceConnection Connection { get; set; }
    IMag Mag { get; set; }

    /// <summary>
    /// Checks whether instrument's sampling state is what we think it should be.
    /// </summary>
    /// <returns></returns>
    bool CheckSamplingState();

    void SetSamplingState(SamplingState state);
}
