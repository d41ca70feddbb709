/*
 * Ends the drive's connected mode. It clears local forcing and sets the connexion status to 3
 * while the teardown runs. It then runs the protection relock service across the device tree and
 * disconnects the protocols manager. Next it resets the MotorRunning and CurrentInjection flags
 * and refreshes the read-only property of the parameters. Finally it sets the connexion status to
 * 0. Model lookups use paths built from the kernel's domain id, DoExecute runs these steps in this
 * fixed order, and the service returns an empty array.
 */
using System;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using Ps3ParametersManager;

namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// Devicebrick : define the after synchro service.
    /// </summary>
    internal class AfterSynchroDriveV1 : SynchronousService
    {
        /// <summary>
        /// The current device.
        /// </summary>
        private readonly IDeviceBrick currentDevice;

        /// <summary>
        /// The protocolsManagerPort.
        /// </summary>
        private readonly DD.ProtMgr.Architecture.IProtocolsManagerPort protocolsManager;

        /// <summary>
        /// The serviceId.
        /// </summary>
        private const string SERVICE_ID = "AfterConnectedMode";

        /// <summary>
        /// Initializes a new instance of the <see cref="AfterSynchroDriveV1"/> class.
        /// </summary>
        /// <param name="serviceOwner">The serviceOwner.</param>
        public AfterSynchroDriveV1(IServiceOwner serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // The owner must be a device brick; its protocols manager is captured once here and
            // used by DoExecute to disconnect.
            this.currentDevice = (IDeviceBrick)serviceOwner;

            this.protocolsManager = this.currentDevice.ProtocolsManager;
        }

        #region Methods

        /// <summary>
        /// Abstract method : execution of service.
        /// </summary>
        /// <param name="arguments">service arguments.</param>
        /// <returns>service result.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {

            // Prefixing the kernel's domain id selects the extra-data parameter model of the
            // current domain's system device module.
            string environmentModelPath = this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";


            // Each path names its model, configuration, parameter and attribute through the MDL,
            // CFG, PRM and ATB segments.
            string connexionStatePath = "MDL#Environment|CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value";
            string localForcingActivePath = "MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state";

            ParametersManager.Architecture.ParametersManagerBrick environmentModel = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(environmentModelPath);

            // Neither attribute is null-checked, so both must exist in the environment model or
            // the calls below throw.
            IAttribute connexionStateAttribute = (IAttribute)environmentModel.GetElement(connexionStatePath);
            IAttribute localForcingAttribute = (IAttribute)environmentModel.GetElement(localForcingActivePath);

            // Local forcing is only written when it is currently on.
            if (localForcingAttribute.AsBoolean())
            {
                localForcingAttribute.ChangeFrom(this, false);
            }

            // Status 3 is held for the whole teardown and replaced by 0 at the end; both are
            // unsigned literals, so the attribute receives a uint value.
            connexionStateAttribute.ChangeFrom(this, 3u);

            // The relock runs before the protocols manager disconnects.
            ProtectionRelock(this.currentDevice);

            // Execute protocolsManager' service .
            object[] result = this.protocolsManager.Disconnect();

            // Changemodelvalue of command_running
            IDeviceBrick mainNano3Device = this.kernel.ElementsProvider.GetElement<DeviceBrick>(this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice");
            IAttribute attributeCommand;
            IParameter parameterCommand;
            IConfiguration configuration;
            ParametersManager.Architecture.IParametersManagerPort deviceExtradatamodel = mainNano3Device.ExtraDataParametersManager;
         
            // The motor flags are reset only when the main system device has an extra-data manager
            // and an Environment model; after that, the DeviceStates configuration and its
            // parameters are not null-checked, so they must exist.
            if (null != deviceExtradatamodel)
            {
                ParametersManager.Valorizations.Model.IModel model = deviceExtradatamodel.GetModel("Environment");

                if (null != model)
                {
                    configuration = model.GetConfiguration("DeviceStates");
                    parameterCommand = configuration.GetParameter("MotorRunning");
            
                    attributeCommand = parameterCommand.GetAttribute("value");
                    attributeCommand.ChangeFrom(this, false);
                    attributeCommand.AsBoolean();

                    parameterCommand = configuration.GetParameter("CurrentInjection");
                    attributeCommand = parameterCommand.GetAttribute("value");
                    attributeCommand.ChangeFrom(this, false);
                    attributeCommand.AsBoolean();
                }
            }

            // The device's parameters manager must implement IPs3ParametersManagerPort; otherwise
            // the as-cast yields null and the next call throws.
            IPs3ParametersManagerPort ps3ParametersManager = this.currentDevice.ParametersManager as IPs3ParametersManagerPort;
            ps3ParametersManager.UpdateReadOnlyPropertyOfParameters();

            // Changemodelvalue replace value  connexionState
            connexionStateAttribute.ChangeFrom(this, 0u);
            
            return new object[] { };
        }


        /// <summary>
        /// Protections the relock.
        /// </summary>
        /// <param name="device">The device.</param>
        private void ProtectionRelock(IDeviceBrick device)
        {
            // Devices without the service are skipped, but their sub-devices are still visited, so
            // the relock reaches every level of the tree depth-first.
            if (device.SynchronousServiceExists("Nano3ProtectionRelock"))
            {
                device.ExecuteSynchronousDeviceService("Nano3ProtectionRelock", null);
            }

            foreach (var subDevice in device.SubDevices)
            {
                ProtectionRelock(subDevice.Value);
            }
        }

        #endregion

        /// <summary>
        /// The ExecSyncService delegate.
        /// </summary>
        private delegate object[] ExecSyncService(string serviceId, params object[] arguments);
    }
}
