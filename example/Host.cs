// The host's part: wires the plug-in's services to the host framework and drive stand-ins.
namespace Example
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using ArchitectureLayer.Architecture;
    using ArchitectureLayer.Services;
    using DD.FM.Architecture;
    using DD.SysDev.Architecture;
    using Nano3DriveV1DeviceServices.Commands;
    using Nano3DriveV1DeviceServices.Connect;
    using ParametersManager.Architecture;
    using Ps3ParametersManager;
    using Stubs.Drive;

    /// <summary>
    /// Creates the kernel, the system device and its drive device, loads the model files, joins the
    /// drive's link and the functions manager, and registers the plug-in's services, as the host does.
    /// </summary>
    public class Host
    {
        #region Fields

        /// <summary>
        /// The kernel.
        /// </summary>
        public readonly Kernel Kernel;

        /// <summary>
        /// The system device (the root).
        /// </summary>
        public readonly SystemDeviceBrick SystemDevice;

        /// <summary>
        /// The drive device, sub-device of the system device.
        /// </summary>
        public readonly DeviceBrick Device;

        /// <summary>
        /// The drive connected to the link.
        /// </summary>
        public readonly Drive Drive;

        /// <summary>
        /// The link to the drive.
        /// </summary>
        public readonly DriveLink Link;

        /// <summary>
        /// The functions manager that shows the dialogs.
        /// </summary>
        public readonly FunctionsManagerBrick Functions;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Host"/> class.
        /// </summary>
        public Host()
        {
            // The domain is the one that the plug-in's element ids begin with.
            string driveId = (string)typeof(CommandNano3ServiceTool).GetField("Nano3DeviceBrickId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string domain = driveId.Substring(0, driveId.IndexOf('#'));
            this.Kernel = new Kernel(domain);

            Assembly plugIn = typeof(CommandNano3ServiceTool).Assembly;
            string models = Path.Combine(Path.GetDirectoryName(plugIn.Location), "Models");
            ParametersManagerBrick environment = this.AddModel(new ParametersManagerBrick(domain + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel"), models, "Environment");
            ParametersManagerBrick topology = this.AddModel(new Ps3ParametersManagerBrick(domain + "#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel"), models, "Topology");
            ParametersManagerBrick deviceParameters = this.AddModel(new Ps3ParametersManagerBrick(domain + "#DEV#Drive#DeviceModule.CD.ParameterModel"), models, "DeviceParameters");

            this.Functions = new FunctionsManagerBrick(domain + "#FunctionsManager");
            this.Kernel.ElementsProvider.AddElement(this.Functions.Id, this.Functions);

            // A drive of the firmware and product that the Topology model names, whose files differ from the model's.
            this.Drive = new Drive();
            this.Drive.FirmwareWord = 0x1200;
            this.Drive.ProductId = 4660;
            this.Drive.CodAddress = ushort.Parse(deviceParameters.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#COD|ATB#mbAddress").AsString());
            this.Drive.Files[1] = new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11 };
            this.Drive.Files[2] = new byte[] { 0, 0, 0, 3 };
            this.Link = new DriveLink(this.Drive);

            this.SystemDevice = new SystemDeviceBrick(domain + "#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice", this.Kernel);
            this.Device = new DeviceBrick(driveId, this.Kernel, this.SystemDevice);
            foreach (DeviceBrick device in new[] { this.SystemDevice, this.Device })
            {
                device.extraDataParametersManager = environment;
                device.protocolsManager = this.Link;
                device.functionManager = this.Functions;
                this.Kernel.ElementsProvider.AddElement(device.Id, device);
            }

            this.SystemDevice.parametersManager = topology;
            this.Device.parametersManager = deviceParameters;

            // The host finds the services by type: the disconnect sequence goes on the system device, the others on the drive.
            foreach (Type type in plugIn.GetTypes().Where(t => typeof(SynchronousService).IsAssignableFrom(t) && !t.IsAbstract))
            {
                DeviceBrick owner = type == typeof(AfterSynchroDriveV1) ? this.SystemDevice : this.Device;
                owner.AddSynchronousService((SynchronousService)Activator.CreateInstance(type, owner));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads one model file into a parameters manager brick and registers the brick.
        /// </summary>
        private ParametersManagerBrick AddModel(ParametersManagerBrick brick, string folder, string modelId)
        {
            brick.LoadModel(Path.Combine(folder, modelId + ".xml"));
            this.Kernel.ElementsProvider.AddElement(brick.Id, brick);
            return brick;
        }

        #endregion
    }
}
