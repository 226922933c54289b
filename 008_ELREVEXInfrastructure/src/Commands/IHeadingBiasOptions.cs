namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Interface defines parameters used by the CalculateHeadingBiasCommand and may be implemented by any model that plans to use it.
    /// </summary>
    public interface IHeadingBiasOptions
    {
        /// <summary>
        /// Gets or sets if user wants heading bias calculation at all.
        /// </summary>
        bool IsHeadingBiasWanted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is base station correction wanted].
        /// </summary>
        bool IsBaseStationCorrectionWanted { get; set; }

        /// <summary>
        /// Gets or sets the line bearing.
        /// </summary>
        double LineBearing { get; set; }

        /// <summary>
        /// Gets or sets the allowed tolerance.
        /// </summary>
        double HeadingTolerance { get; set; }

        /// <summary>
        /// Gets or sets the current line heading bias.
        /// </summary>
        double LineHeadingBias { get; set; }

        /// <summary>
        /// Gets or sets the current tie heading bias.
        /// </summary>
        double TieHeadingBias { get; set; }
    }
}
