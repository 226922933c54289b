namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Lists the sources available for synchronisation, including manual entry and none.
    /// </summary>
    public enum SyncDevices
    {
        GPS,
        Computer,
        IntegratedGPS,
        Manual,
        Nothing,
        Transceiver
    }
}
