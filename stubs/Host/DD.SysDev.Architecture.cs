// Stand-in of the host framework: the device bricks of the system device tree.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    /// <summary>
    /// A device of the tree: its parent, its sub-devices, its managers and its services.
    /// </summary>
    public interface IDeviceBrick : IArchitectureElement, IServiceOwner
    {
        #region Properties

        /// <summary>
        /// Gets the parent device, null for the root.
        /// </summary>
        IDeviceBrick ParentDevice { get; }

        /// <summary>
        /// Gets the sub-devices by id.
        /// </summary>
        IDictionary<string, IDeviceBrick> SubDevices { get; }

        /// <summary>
        /// Gets the parameters manager of the device.
        /// </summary>
        IParametersManagerPort ParametersManager { get; }

        /// <summary>
        /// Gets the parameters manager of the extra data.
        /// </summary>
        IParametersManagerPort ExtraDataParametersManager { get; }

        /// <summary>
        /// Gets the protocols manager that links to the device.
        /// </summary>
        IProtocolsManagerPort ProtocolsManager { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether the device has a synchronous service of that id.
        /// </summary>
        /// <param name="serviceId">The id of the service.</param>
        /// <returns>True when the service exists.</returns>
        bool SynchronousServiceExists(string serviceId);

        /// <summary>
        /// Executes a synchronous service of the device.
        /// </summary>
        /// <param name="serviceId">The id of the service.</param>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The result of the service, null when there is no such service.</returns>
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);

        #endregion
    }

    /// <summary>
    /// A device of the tree.
    /// </summary>
    public class DeviceBrick : IDeviceBrick
    {
        #region Fields

        /// <summary>
        /// The parameters manager of the device.
        /// </summary>
        public IParametersManagerPort parametersManager;

        /// <summary>
        /// The parameters manager of the extra data.
        /// </summary>
        public IParametersManagerPort extraDataParametersManager;

        /// <summary>
        /// The functions manager that shows the dialogs.
        /// </summary>
        public IFunctionsProvider functionManager;

        /// <summary>
        /// The protocols manager that links to the device.
        /// </summary>
        public IProtocolsManagerPort protocolsManager;

        /// <summary>
        /// The synchronous services by id.
        /// </summary>
        private readonly Dictionary<string, SynchronousService> services = new Dictionary<string, SynchronousService>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceBrick"/> class.
        /// </summary>
        /// <param name="id">The id of the device.</param>
        /// <param name="kernel">The kernel.</param>
        /// <param name="parentDevice">The parent device, null for the root; a parent DeviceBrick gets this device among its sub-devices.</param>
        public DeviceBrick(string id, IKernel kernel, IDeviceBrick parentDevice)
        {
            this.Id = id;
            this.Kernel = kernel;
            this.ParentDevice = parentDevice;
            this.SubDevices = new Dictionary<string, IDeviceBrick>();
            DeviceBrick parent = parentDevice as DeviceBrick;
            if (parent != null)
            {
                parent.SubDevices[id] = this;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the device.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the kernel.
        /// </summary>
        public IKernel Kernel { get; }

        /// <summary>
        /// Gets the parent device, null for the root.
        /// </summary>
        public IDeviceBrick ParentDevice { get; }

        /// <summary>
        /// Gets the sub-devices by id.
        /// </summary>
        public IDictionary<string, IDeviceBrick> SubDevices { get; }

        /// <summary>
        /// Gets the parameters manager of the device.
        /// </summary>
        public IParametersManagerPort ParametersManager
        {
            get { return this.parametersManager; }
        }

        /// <summary>
        /// Gets the parameters manager of the extra data.
        /// </summary>
        public IParametersManagerPort ExtraDataParametersManager
        {
            get { return this.extraDataParametersManager; }
        }

        /// <summary>
        /// Gets the protocols manager that links to the device.
        /// </summary>
        public IProtocolsManagerPort ProtocolsManager
        {
            get { return this.protocolsManager; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a synchronous service, kept under its id.
        /// </summary>
        /// <param name="service">The service.</param>
        public void AddSynchronousService(SynchronousService service)
        {
            this.services[service.Id] = service;
        }

        /// <summary>
        /// Tells whether the device has a synchronous service of that id.
        /// </summary>
        /// <param name="serviceId">The id of the service.</param>
        /// <returns>True when the service exists.</returns>
        public bool SynchronousServiceExists(string serviceId)
        {
            return serviceId != null && this.services.ContainsKey(serviceId);
        }

        /// <summary>
        /// Executes a synchronous service of the device.
        /// </summary>
        /// <param name="serviceId">The id of the service.</param>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The result of the service, null when there is no such service.</returns>
        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            SynchronousService service;
            if (serviceId == null || !this.services.TryGetValue(serviceId, out service))
            {
                return null;
            }

            return service.Execute(arguments);
        }

        #endregion
    }

    /// <summary>
    /// The root of the device tree.
    /// </summary>
    public class SystemDeviceBrick : DeviceBrick
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDeviceBrick"/> class.
        /// </summary>
        /// <param name="id">The id of the system device.</param>
        /// <param name="kernel">The kernel.</param>
        public SystemDeviceBrick(string id, IKernel kernel)
            : base(id, kernel, null)
        {
        }

        #endregion
    }
}
