// Stand-in of the host framework: the port of the protocols manager (the link to a device).
namespace DD.ProtMgr.Architecture
{
    /// <summary>
    /// The link to a device: connection, lock and communication services.
    /// </summary>
    public interface IProtocolsManagerPort
    {
        #region Methods

        /// <summary>
        /// Takes the lock of the protocol.
        /// </summary>
        /// <returns>False while the lock is held.</returns>
        bool LockProtocol();

        /// <summary>
        /// Releases the lock of the protocol.
        /// </summary>
        void ReleaseProtocolLock();

        /// <summary>
        /// Tells whether the link is in timeout.
        /// </summary>
        /// <returns>True when the device does not answer.</returns>
        bool IsInTimeout();

        /// <summary>
        /// Opens the link (counted).
        /// </summary>
        /// <returns>{ bool success, byte ... }.</returns>
        object[] Connect();

        /// <summary>
        /// Closes the link (counted: it stays open until every Connect has its Disconnect).
        /// </summary>
        /// <returns>{ bool success }.</returns>
        object[] Disconnect();

        /// <summary>
        /// Executes a communication service.
        /// </summary>
        /// <param name="serviceId">The id of the service.</param>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The answer, or null when the link cannot carry it.</returns>
        object[] ExecuteCommunicationService(string serviceId, params object[] arguments);

        #endregion
    }
}
