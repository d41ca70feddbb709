using System;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;

namespace Nano3DriveV1DeviceServices.Commands
{
    /// <summary>
    /// This service class enable the user to launch the drive control .
    /// </summary>
    public class RunCommandNano3Service : CommandBaseNano3Service
    {
        #region Constants and fields
        /// <summary>
        /// The serviceId.
        /// </summary>
        public new const string _ServiceId = "RunCommandService";

        /// <summary>
        /// SystemDevice Brick
        /// </summary>
        private IDeviceBrick systemDeviceBrick;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RunCommandNano3Service class.
        /// </summary>
        /// <param name="serviceOwner">The serviceOwner.</param>
        public RunCommandNano3Service(IArchitectureElement serviceOwner)
            : base(RunCommandNano3Service._ServiceId, serviceOwner)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Executes the service.
        /// This service allows the user to launch the drive control manually 
        /// </summary>
        /// <param name="arguments">service's arguments.</param>
        /// <returns>service's result.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // set extradata configuration's changes
            if (this.DeviceBrick != null)
            {
                // The parent is cast straight to SystemDeviceBrick, so a parent of another type
                // throws InvalidCastException. When DeviceBrick is null the field keeps its
                // earlier value, or stays null on the first call, and the lookup below throws.
                this.systemDeviceBrick = (SystemDeviceBrick)this.DeviceBrick.ParentDevice;
            }

            // The result is false unless the drive is connected and the command word was updated;
            // this value is the only sign that nothing was sent.
            bool successCommand = false;

            // Get connected State value
            ParametersManager.Valorizations.Attributes.IAttribute attributeTemp = (ParametersManager.Valorizations.Attributes.IAttribute)this.systemDeviceBrick.ExtraDataParametersManager.GetElement("MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state");

            // The run bit is set only while State_IsConnected is true. A missing attribute counts
            // as not connected.
            if (attributeTemp != null && attributeTemp.AsBoolean()) // State= connected
            {
                // Get ioc command from extradataParameterModel 
                ushort iocCommand = ServiceTool.GetIocCommand(((SystemDeviceBrick)this.DeviceBrick.ParentDevice));

                // set run command 
                iocCommand = ServiceTool.SetIocCommandRunState(iocCommand, true);

                // set ioc command
                ServiceTool.SetIocCommand(this.SystemDevice, iocCommand);

                // Success only means the command word in the model now has the run bit set. The
                // word itself is sent to the drive by the background command service.
                successCommand = true;
            }

            object[] result = new object[] { successCommand };

            return result;
        }
        #endregion
    }
}
