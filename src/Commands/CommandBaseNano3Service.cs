using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;

namespace Nano3DriveV1DeviceServices.Commands
{
    /// <summary>
    /// Base class of the services that provide the ioc command of the drive: it gives them the
    /// device that owns them, the system device above it and the command tool.
    /// </summary>
    public abstract class CommandBaseNano3Service : SynchronousService
    {
        #region Constants and fields
        /// <summary>
        /// The serviceId.
        /// </summary>
        public const string _ServiceId = "CommandBaseNano3Service";

        /// <summary>
        /// The name of the function used to execute the service.
        /// </summary>
        protected const string _FunctionNameDoExecute = "DoExecute";

        /// <summary>
        /// The tool that reads and writes the ioc command data.
        /// </summary>
        private readonly CommandNano3ServiceTool serviceTool;

        /// <summary>
        /// The device that owns the service; null when the owner is not a device.
        /// </summary>
        private readonly IDeviceBrick deviceBrick;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CommandBaseNano3Service class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceOwner">The serviceOwner.</param>
        protected CommandBaseNano3Service(string serviceId, IArchitectureElement serviceOwner)
            : base(serviceId, (IServiceOwner)serviceOwner)
        {
            this.deviceBrick = serviceOwner as IDeviceBrick;
            this.serviceTool = new CommandNano3ServiceTool();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the tool that reads and writes the ioc command data.
        /// </summary>
        protected CommandNano3ServiceTool ServiceTool
        {
            get
            {
                return this.serviceTool;
            }
        }

        /// <summary>
        /// Gets the device that owns the service.
        /// </summary>
        protected IDeviceBrick DeviceBrick
        {
            get
            {
                return this.deviceBrick;
            }
        }

        /// <summary>
        /// Gets the system device, parent of the owner; null when the owner has no system device
        /// as parent.
        /// </summary>
        protected SystemDeviceBrick SystemDevice
        {
            get
            {
                SystemDeviceBrick systemDevice = null;
                if (this.deviceBrick != null)
                {
                    systemDevice = this.deviceBrick.ParentDevice as SystemDeviceBrick;
                }

                return systemDevice;
            }
        }
        #endregion
    }
}
