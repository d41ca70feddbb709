/*
 * Writes the drive's stored command word, target speed and lock id to the device through the
 * protocols manager, but only while the system device holds a lock id. The three values are read
 * from the parent system device's extra data through ServiceTool and sent in one
 * WriteCommandAndStatus call while the protocol lock is held. If the sent command has its reset
 * flag set, that flag is then cleared in the stored command word. The result is a one-element
 * array holding the success flag.
 */
using System;
using System.Globalization;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;


namespace Nano3DriveV1DeviceServices.Commands
{
    /// <summary>
    /// This service class Initialises the background services that provide the ioc command of the drive .
    /// </summary>
    public class CommandNano3BackgroundService : CommandBaseNano3Service
    {
        #region Constants and fields
        /// <summary>
        /// Local stop component data id.
        /// </summary>
        public const string _LocalStopComponentId = "LocalStopComponent";

        /// <summary>
        /// Local forced component data id.
        /// </summary>
        public const string _LocalForcedComponentId = "LocalForcedComponent";

        /// <summary>
        /// The .ServiceId.
        /// </summary>
        public new const string _ServiceId = "CommandBackgroundService";

        /// <summary>
        /// The service owner, cast to a device brick in the constructor; its parent device supplies
        /// the extra-data parameters manager and the system device values.
        /// </summary>
        private IDeviceBrick device;

        /// <summary>
        /// Stays null unless the parent device has an extra-data parameters manager; otherwise it
        /// is taken from the Environment model's CommandStates configuration.
        /// </summary>
        private IAttribute commandValue;
        private IAttribute param;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CommandNano3BackgroundService class.
        /// </summary>
        /// <param name="serviceOwner">The serviceOwner.</param>
        public CommandNano3BackgroundService(IArchitectureElement serviceOwner)
            : base(_ServiceId, serviceOwner)
        {
            this.device = (IDeviceBrick)serviceOwner;

            IParametersManagerPort parentExtParametersManager = this.device.ParentDevice.ExtraDataParametersManager;
            // When a manager exists, the model, configuration and parameter returned below are not
            // null-checked, so they must exist in it.
            if (parentExtParametersManager != null)
            {
                ParametersManager.Valorizations.Model.IModel model = parentExtParametersManager.GetModel("Environment");
                commandValue = model.GetConfiguration("CommandStates").GetParameter("Command.Value").GetAttribute("command.value");
            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// Executes the service.
        /// This service allows the user to send the drive ioc command.
        /// </summary>
        /// <param name="arguments">service's arguments.</param>
        /// <returns>service's result.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Result true if the service was executed with success, else false.
            bool success = true;

            // Without a lock id nothing is sent and the method still reports success.
            bool locked = ServiceTool.HasLockId(this.SystemDevice);
            if (locked)
            {
                // Get ioc information
                ushort lockId = ServiceTool.GetIocLockId(((SystemDeviceBrick)this.DeviceBrick.ParentDevice));
                // Command word and speed are read fresh on every execution, so changes to the
                // stored values are picked up on the next run.
                ushort command = ServiceTool.GetIocCommand(((SystemDeviceBrick)this.DeviceBrick.ParentDevice));
                ushort speed = ServiceTool.GetIocTarget(((SystemDeviceBrick)this.DeviceBrick.ParentDevice));

                IProtocolsManagerPort protocolsManager = ServiceTool.GetProtocolsManager(this.kernel);
                if (protocolsManager != null)
                {
                    // If the protocol lock cannot be taken, the write is skipped and success stays
                    // true.
                    if (protocolsManager.LockProtocol())
                    {
                        try
                        {
                            // After the command id, the arguments are system device address 0x01,
                            // port 0x00, the WriteCommand action id, then command, speed and lock
                            // id in that order.
                            object[] response = protocolsManager.ExecuteCommunicationService(CommandNano3ServiceTool._WriteCommandId, CommandNano3ServiceTool._SystemDeviceAdd, CommandNano3ServiceTool._PortId, CommandNano3ServiceTool._WriteCommandActionId, command, speed, lockId);
                            // Only a null response counts as failure; the content of a non-null
                            // response is not checked.
                            if (response == null)
                            {
                                success = false;
                            }

                            // Check the command reset state
                            if (ServiceTool.HasCommandResetState(command))
                            {
                                // Clearing the reset flag after the write stops it from being sent
                                // again on later executions; with the 0x0002 reset bit used by
                                // CommandNano3ServiceTool, a stored 0x0003 becomes 0x0001.
                                command = ServiceTool.SetIocCommandResetState(command, false);
                                ServiceTool.SetIocCommand(this.SystemDevice, command);
                            }
                        }
                        finally
                        {
                            // Released in finally, so an exception from the write or the reset
                            // update cannot leave the protocol locked.
                            protocolsManager.ReleaseProtocolLock();
                        }
                    }
                }
                else
                {
                    success = false;
                    // The message names this class and DoExecute, and it is only reported when a
                    // kernel is available.
                    string text = string.Format(CultureInfo.InvariantCulture, CommandNano3ServiceTool._ErrorMsgCanNotGetProtocolManager, this.GetType().FullName, _FunctionNameDoExecute);
                    if (this.kernel != null)
                    {
                        this.kernel.ServicesManager.NotifyError(ErrorLevel.ERROR, text);
                    }
                }
            }

            object[] result = new object[] { success };


            return result;
        }
        #endregion
    }
}
