using DD.SysDev.Architecture;

namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// The device, its address and the transfer service whose compatibility is to be checked.
    /// </summary>
    public class CheckForTransfertCompability
    {
        #region Fields
        /// <summary>
        /// The device to transfer.
        /// </summary>
        private readonly DeviceBrick device;

        /// <summary>
        /// The address of the device on its link.
        /// </summary>
        private readonly byte deviceAddress;

        /// <summary>
        /// The id of the transfer service.
        /// </summary>
        private readonly string serviceId;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CheckForTransfertCompability class.
        /// </summary>
        /// <param name="device">The device to transfer.</param>
        /// <param name="deviceAddress">The address of the device on its link.</param>
        /// <param name="serviceId">The id of the transfer service.</param>
        public CheckForTransfertCompability(DeviceBrick device, byte deviceAddress, string serviceId)
        {
            this.device = device;
            this.deviceAddress = deviceAddress;
            this.serviceId = serviceId;
        }
        #endregion
    }
}
