namespace ELREVEX.Model.Constants;

/// <summary>
/// Text pieces the Synapse commanders build their command lines from.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Ends every Synapse command line.
    /// </summary>
    public const string Cr = "\r";

    /// <summary>
    /// A two-digit zero; as the sample rate of a "$smpl" command it stops sampling.
    /// </summary>
    public const string ZeroPadding00 = "00";

    /// <summary>
    /// The single digit a "$sync" command carries.
    /// </summary>
    public const string PaddingDigit1 = "1";
}
