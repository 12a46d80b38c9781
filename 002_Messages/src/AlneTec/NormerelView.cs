namespace AlneTec
{
    /// <summary>
    /// Used to define the reliability of a serialization.
    /// Use ReliableDeltaCompressed for low-frequency messages as it ensures updates using a delta
    /// algorithm/updated only when data changed.
    /// </summary>
    public enum ViewSynchronization
    {
        /// <summary>
        /// Off is 0, so a zero-initialized setting sends nothing. Values are explicit; keep them
        /// stable, because Unity stores serialized enum fields as their number.
        /// </summary>
        Off = 0,
        ReliableDeltaCompressed = 1,
        Unreliable = 2,
        UnreliableOnChange = 3,
    }

    /// <summary>
    /// Defines how ownership of a view can be transferred.
    /// </summary>
    public enum OwnershipOption
    {
        /// <summary>Ownership can't be obtained. Is locked.</summary>
        Fixed = 0,

        /// <summary>Ownership can be taken away from the current owner who can't object.</summary>
        Takeover = 1,

        /// <summary>Ownership can be requested with the current owner keeping the right to object.</summary>
        Request = 2,
    }
}
