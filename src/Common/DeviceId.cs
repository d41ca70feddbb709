namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// The product id of a device, as the drive sends and checks it when its system is opened.
    /// </summary>
    public class DeviceId
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DeviceId class.
        /// </summary>
        /// <param name="value">The product id.</param>
        public DeviceId(ushort value)
        {
            this.Value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the product id.
        /// </summary>
        public ushort Value { get; private set; }
        #endregion
    }
}
