using DD.SysDev.Architecture;

namespace Nano3DriveV1DeviceServices.Upload
{
    /// <summary>
    /// Base of the basic transfer services of the drive.
    /// </summary>
    public abstract class BasicTransferService : TransferService
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the BasicTransferService class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceOwner">The device transferred.</param>
        protected BasicTransferService(string serviceId, IDeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
        }
        #endregion
    }
}
