namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// Result of a parameters refresh step.
    /// </summary>
    public enum RefreshResult
    {
        /// <summary>
        /// The refresh succeeded.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The device did not answer.
        /// </summary>
        TimeOut = 1,

        /// <summary>
        /// The connection must be established again.
        /// </summary>
        NeedReConnect = 2
    }
}
