/*
 * Checks that a parsed device response fits the magnetometer currently selected. Validate
 * dispatches on the response's ResponseName string and compares it against properties of the
 * injected mag's Structure. On a mismatch it reports the reason to the user as an error through
 * User.Tell and returns false.
 */
#pragma warning disable IDE0066 // Convert switch statement to expression

namespace ELREVEX.Communication.Responders;

using Infrastructure;

using Infrastructure.Mag;

using Model;

using Parsing.Responses;

using Parsing.Responses.Original;

using Parsing.Responses.Syn;

using Infrastructure.Events.Errors;

/// <summary>
/// Mag.Structure is read on every call rather than copied at construction.
/// </summary>
public class MagResponseValidator(IMag mag)
{
    private IMag Mag { get; } = mag;

    public bool Validate(IDeviceRO response)
    {
        // Matching uses nameof strings, so ResponseName must equal the class name exactly; any
        // name not listed here falls through to true.
        switch (response.ResponseName)
        {
            case nameof(SynReadingRO):
                if (Mag.Structure.MagType != MagType.SeaSPY)
                {
                    User.Tell($"Unexpected reading. Try selecting a {MagType.SeaSPY}.", MessageTypes.Error);
                    return false;
                }
                break;
            case nameof(SeaSpyGradReadingRO):
                if (!Mag.Structure.IsSeaSPYGradiometer)
                {
                    // The as cast yields null if the object is not that type, which the ?. on
                    // MagName tolerates, leaving the names blank in the message.
                    var rsp = response as SeaSpyGradReadingRO;
                    User.Tell($"Reading from {rsp?.MagName} doesn't match selected mag. Select a {rsp?.MagName}.", MessageTypes.Error);
                    return false;
                }
                break;
            case nameof(LongReadingRO):
                // Long readings are accepted only for a SeaSPY that is not a gradiometer.
                if (!Mag.Structure.IsSeaSPY || Mag.Structure.IsSeaSPYGradiometer)
                {
                    var rsp = response as LongReadingRO;
                    User.Tell($"Reading from {rsp?.MagName} doesn't match selected mag. Select a {rsp?.MagName}.", MessageTypes.Error);
                    return false;
                }
                break;
            case nameof(SeaQuest2ReadingRO):
                // This direct cast throws InvalidCastException if ResponseName claims this type
                // but the object is another.
                var rso = (SeaQuest2ReadingRO)response;
                // A SeaQuest2 reading is accepted for either a SeaQuest or a SeaQuest2 selection,
                // while SeaQuestReadingRO below is accepted only for SeaQuest.
                if (Mag.Structure.MagType != MagType.SeaQuest && Mag.Structure.MagType != MagType.SeaQuest2)
                {
                    User.Tell($"Reading from {rso?.MagName} doesn't match selected mag. Select a {rso?.MagName}.", MessageTypes.Error);
                    return false;
                }
                break;
            case nameof(SeaQuestReadingRO):
                var rsq = (SeaQuestReadingRO)response;
                if (Mag.Structure.MagType != MagType.SeaQuest)
                {
                    User.Tell($"Reading from {rsq.MagName} doesn't match selected mag {Mag.Structure.MagType}. Select a {rsq.MagName}.", MessageTypes.Error);
                    return false;
                }
                // GPS presence must agree in both directions, and each direction has its own
                // message.
                if (rsq.SensorSlotList.Any(s => s.Type == SensorType.GPS) && !Mag.Structure.SensorList.Contains(SensorType.GPS))
                {
                    User.Tell("Reading has GPS but selected mag does not. Select a different SeaQuest.", MessageTypes.Error);
                    return false;
                }
                if (!rsq.SensorSlotList.Any(s => s.Type == SensorType.GPS) && Mag.Structure.SensorList.Contains(SensorType.GPS))
                {
                    User.Tell("Selected Mag has GPS but reading does not. Select a different SeaQuest.", MessageTypes.Error);
                    return false;
                }
                // Only sensors whose Type is not None are counted, and together with the next
                // check the counts must be equal; for example, a mag with 3 and a reading with 2
                // fails the next check with "fewer".
                if (Mag.Structure.SensorList.Count(s => s.Type != SensorType.None) < rsq.SensorSlotList.Count(s => s.Type != SensorType.None))
                {
                    User.Tell("Reading has more sensors than selected mag. Select a different SeaQuest.", MessageTypes.Error);
                    return false;
                }
                if (rsq.SensorSlotList.Count(s => s.Type != SensorType.None) < Mag.Structure.SensorList.Count(s => s.Type != SensorType.None))
                {
                    User.Tell("Reading has fewer sensors than selected mag. Select a different SeaQuest.", MessageTypes.Error);
                    return false;
                }
                // Each active mag sensor needs a reading slot with the same type and SlotId; for
                // example, a mag sensor at slot 1 fails against a same-type reading sensor at slot
                // 2, even when the counts matched.
                if (Mag.Structure.SensorList.Where(s => s.Type != SensorType.None).Any(sensor => !rsq.SensorSlotList.Any(ss => ss.Type == sensor.Type && ss.SlotId == sensor.SlotId)))
                {
                    User.Tell("Reading has different sensors than selected mag. Select a different SeaQuest.", MessageTypes.Error);
                    return false;
                }
                break;
        }
        return true;
    }
}
