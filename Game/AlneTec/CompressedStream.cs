namespace AlneTec
{
    /// <summary>
    /// Compression mode of streamed data.
    /// </summary>
    public enum CompressedStream
    {
        /// <summary>
        /// Off is 0 and is the default. DeltaCompressed shares the value 1 with
        /// ViewSynchronization.ReliableDeltaCompressed.
        /// </summary>
        Off = 0,
        DeltaCompressed = 1,
    }
}
