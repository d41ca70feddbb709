using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;

namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// The ioc exchanges of a service with a device: the address it sends to and the outcome of
    /// its last operation.
    /// </summary>
    public class IOCConnection
    {
        #region Constants and fields
        /// <summary>
        /// The address of the drive on its link.
        /// </summary>
        private const byte _DefaultDestinationAddress = 1;

        /// <summary>
        /// The index of the success in the operation result.
        /// </summary>
        private const int _SuccessIndex = 0;

        /// <summary>
        /// The outcome of the last operation.
        /// </summary>
        private object[] operationResult;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the IOCConnection class.
        /// </summary>
        /// <param name="device">The device the exchanges go to.</param>
        /// <param name="protocolsManager">The link to the device.</param>
        public IOCConnection(IDeviceBrick device, IProtocolsManagerPort protocolsManager)
        {
            this.DestinationAddress = _DefaultDestinationAddress;
            this.Reset();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the address of the device on its link.
        /// </summary>
        public byte DestinationAddress { get; set; }

        /// <summary>
        /// Gets the outcome of the last operation: [0] its success, [1] the error message of a
        /// failure.
        /// </summary>
        public object[] OperationResult
        {
            get
            {
                return this.operationResult;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Forgets the last operation: the result is a failure with no message.
        /// </summary>
        public void Reset()
        {
            this.operationResult = new object[] { false, null };
        }

        /// <summary>
        /// Checks the reply of a communication service and records its outcome.
        /// </summary>
        /// <param name="reply">The reply of the service.</param>
        /// <param name="message">The error message recorded on a failure.</param>
        /// <returns>True for a reply whose first item is true.</returns>
        public bool CheckError(object[] reply, string message)
        {
            bool success = reply != null && reply.Length > _SuccessIndex && reply[_SuccessIndex] is bool && (bool)reply[_SuccessIndex];
            this.operationResult = new object[] { success, success ? null : message };
            return success;
        }
        #endregion
    }
}
