namespace AlneTec
{
    /// <summary>
    /// Which rigidbody values are synchronized.
    /// </summary>

    public enum OnSerializeRigidBody
    {
        /// <summary>
        /// The default, 0, syncs velocity only, not All.
        /// </summary>
        OnlyVelocity = 0,
        OnlyAngularVelocity = 1,
        All = 2,
    }


    /// <summary>
    /// Which transform values are synchronized.
    /// </summary>

    public enum OnSerializeTransform
    {
        /// <summary>
        /// The default, 0, syncs position only; All is 4.
        /// </summary>
        OnlyPosition = 0,
        OnlyRotation = 1,
        OnlyScale = 2,
        PositionAndRotation = 3,
        All = 4,
    }
    
}
