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
    /// This tool class provides the helpers used by the ioc command services of the drive .
    /// </summary>
    public class CommandNano3ServiceTool
    {
        #region Constants and fields

        /// <summary>
        /// IocCommendValue tag
        /// </summary>
        public enum CommandServiceArgumentIds : int
        {
            /// <summary>
            /// Command data argument id.
            /// </summary>
            CommandData = 0,
        }

        /// <summary>
        /// The name of the function used to get the lock id.
        /// </summary>
        protected const string _FunctionNameGetLockId = "GetLockId";

        /// <summary>
        /// The name of the function used to set the lock id.
        /// </summary>
        protected const string _FunctionNameSetLockId = "SetLockId";

        /// <summary>
        /// The name of the function user to remove the lock id.
        /// </summary>
        protected const string _FunctionNameRemoveLockId = "RemoveLockId";

        /// <summary>
        /// The name of the function used get ioc command.
        /// </summary>
        protected const string _FunctionNameGetIocCommand = "GetIocCommand";

        /// <summary>
        /// Write command to drive action.
        /// </summary>
        public const string _WriteCommandActionId = "WriteCommand";

        /// <summary>
        /// Reset command to drive action.
        /// </summary>    
        public const string _ResetCommandActionId = "ResetCommand";

        /// <summary>
        /// Lock unlock drive action.
        /// </summary>    
        public const string _LockUnlockActionId = "LockUnlock";

        /// <summary>
        /// The name of the function used set ioc command.
        /// </summary>
        protected const string _FunctionNameSetIocCommand = "SetIocCommand";

        /// <summary>
        /// The name of the functiona used to get the ioc target.
        /// </summary>
        protected const string _FunctionNameGetIocTarget = "GetIocTarget";

        /// <summary>
        /// The name of the function used to set the ioc target.
        /// </summary>
        protected const string _FunctionNameSetIocTarget = "SetIocTarget";

        /// <summary>
        /// The name of the function used to check the communication service result.
        /// </summary>
        protected const string _FunctionNameCheckCommunicationServiceResult = "CheckCommunicationServiceResult";

        /// <summary>
        /// The error message when trying to get the protocol manager.
        /// { 0 : class name } { 1 : function name }
        /// </summary>
        public const string _ErrorMsgCanNotGetProtocolManager = "{0}-{1} : can not get protocol manager.";

        /// <summary>
        /// Error returned when the service never returned a value.
        /// </summary>
        protected const string _ErrorMsgCommunicationServiceReturnNoValue = "{0}-{1} : the communication service has returned nothing.";

        /// <summary>
        /// Error returned when the service has returned bad length.
        /// </summary>
        protected const string _ErrorMsgCommunicationServiceReturnBadLength = "{0}-{1} : the communication service has returned an unexpected count of data.";

        /// <summary>
        /// Error returned by when the service has returned a bad data type.
        /// </summary>
        protected const string _ErrorMsgCommunicationServiceReturnBadDataType = "{0}-{1} : the communication service has returned an unexpected data type.";

        /// <summary>
        /// Error returned by when the communication service has fail.
        /// </summary>
        protected const string _ErrorMsgCommunicationServiceFailed = "{0}-{1} : the communication service has failed.";

        /// <summary>
        /// Error returned by when the command data can not be retrieved.
        /// </summary>
        protected const string _ErrorMsgCanNotGetCommandData = "{0}-{1} : can not get the command data.";

        /// <summary>
        /// Error returned when the lock id can not be get from the data.
        /// </summary>
        protected const string _ErrorMsgCanNotGetLockIdFromData = "{0}-{1} : can not get the lock id from data \"{2}\".";

        /// <summary>
        /// The error message when trying to get the lock id.
        /// { 0 : class name } { 1 : function name }
        /// </summary>
        public const string _ErrorMsgCanNotGetLockIdData = "{0}-{1} : can not get the lock id.";

        /// <summary>
        /// The error message when trying to get the ioc command.
        /// { 0 : class name } { 1 : function name }
        /// </summary>
        public const string _ErrorMsgCanNotGetIocCommand = "{0}-{1} : can not get ioc command.";

        /// <summary>
        /// The error message when trying to get the ioc target.
        /// { 0 : class name } { 1 : function name }
        /// </summary>
        public const string _ErrorMsgCanNotGetIocTarget = "{0}-{1} : can not get ioc target.";

        /// <summary>
        /// Error returned when the data has not the expected data type.
        /// </summary>
        public const string _ErrorMsgBadDataType = "{0}-{1} : data \"{2}\" has a bad type \"{3}\", type \"{4}\" is expected.";

        /// <summary>
        /// The data id used to get and set the lock id.
        /// </summary>
        public const string _CommandLockIdDataId = "Command.LockId";

        /// <summary>
        /// The data id of the command state.
        /// </summary>
        public const string _CommandStateDataId = "Command.State";

        /// <summary>
        /// The data id of the command value.
        /// </summary>
        public const string _CommandValueDataId = "Command.Value";

        /// <summary>
        /// Default speed.
        /// </summary>
        public const ushort _DefaultSpeed = 0;

        /// <summary>
        /// The DeviceId of Nano3 DeviceBrick.
        /// </summary>
        private const string Nano3DeviceBrickId = "ATV12#DEV#Drive#DeviceModule.DD.Device";

        /// <summary>
        /// The DeviceId of Nano3 Extra Data Parameter.
        /// </summary>
        private const string Nano3ExtraDataPM = "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

        /// <summary>
        /// Command attribute paths.
        /// </summary>
        private const string COMMAND_LOCKID ="MDL#Environment|CFG#ATVCommandState|PRM#Command_LockId|ATB#command.value";
        private const string COMMAND_WORD = "MDL#Environment|CFG#ATVCommandState|PRM#Command_Word|ATB#command.value";
        private const string COMMAND_VALUE = "MDL#Environment|CFG#ATVCommandState|PRM#Command_Value|ATB#command.value";

        /// <summary>
        /// LockId Path
        /// </summary>
        private const string LockIdPRMPath = "MDL#Environment|CFG#CommandStates|PRM#Command.LockId|ATB#command.value";

        /// <summary>
        /// The length of the service result.
        /// </summary>
        private const int _ServiceResultLength = 2;

        /// <summary>
        /// The index of the result success position.
        /// </summary>
        private const int _ServiceResultSuccessIndex = 0;

        /// <summary>
        /// Connect command component data id.
        /// </summary>
        public const string _ConnectCommandComponentId = "ConnectCommandComponent";

        /// <summary>
        /// Disconnect command component data id.
        /// </summary>
        public const string _DisconnectCommandComponentId = "DisconnectCommandComponent";
        
        /// <summary>
        /// Connected state component data id.
        /// </summary>
        public const string _ConnectedStateComponentId = "ConnectedStateComponent";

        /// <summary>
        /// Not connected state component data id.
        /// </summary>
        public const string _NotConnectedStateComponentId = "NotConnectedStateComponent";

        /// <summary>
        /// Run command component data id.
        /// </summary>    
        public const string _RunCommandComponentId = "RunCommandComponent";

        /// <summary>
        /// Stop command component data id.
        /// </summary>    
        public const string _StopCommandComponentId = "StopCommandComponent";

        /// <summary>
        /// Forward command component data id.
        /// </summary>    
        public const string _ForwardCommandComponentId = "ForwardCommandComponent";

        /// <summary>
        /// Reverse command component data id.
        /// </summary>    
        public const string _ReverseCommandComponentId = "ReverseCommandComponent";

        /// <summary>
        /// Speed command component data id.
        /// </summary>    
        public const string _SpeedCommandDataComponentId = "SpeedCommandComponent";

        /// <summary>
        /// Reset command component data id.
        /// </summary>    
        public const string _ResetCommandComponentId = "ResetCommandComponent";
        
       
        /// <summary>
        /// Lock drive service id.
        /// </summary>
        public const string _LockServiceId = "LockUnlock";

        /// <summary>
        /// Write command and update status command id
        /// </summary>
        public const string _UpdateStatusCommandId = "UpdateStatusAndVelocity";

        /// <summary>
        /// Write command and update status command id
        /// </summary>
        public const string _WriteCommandId = "WriteCommandAndStatus";

        /// <summary>
        /// System device address.
        /// </summary>
        public const byte _SystemDeviceAdd = 0x01;

        /// <summary>
        /// Port id.
        /// </summary>
        public const byte _PortId = 0x00;

        /// <summary>
        /// Default ioc command.
        /// </summary>
        public const ushort _DefaultIocCommand = 0x0000;

        /// <summary>
        /// Empty ioc command.
        /// </summary>
        public const ushort _EmptyIocCommand = 0x0000;
        
        /// <summary>
        /// Default ioc target.
        /// </summary>
        public const ushort _DefaultIocTarget = 0x0000;

        /// <summary>
        /// run command value
        /// </summary>
        public const ushort _RunCommandValue = 0x0001;

        /// <summary>
        /// reset command value
        /// </summary>
        public const ushort _ResetCommandValue = 0x0002;

        /// <summary>
        /// reverse command value
        /// </summary>
        public const ushort _ReverseCommandValue = 0x0004;
        #endregion

        #region Public methods

        /// <summary>
        /// The gets the protocols manager.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <returns>The protocols manager.</returns>
        public IProtocolsManagerPort GetProtocolsManager(IKernel kernel)
        {
            // This returns null when no drive device with that id is registered; callers must
            // handle null.
            IProtocolsManagerPort protocolsManager = null;
            // The element is checked before it is fetched, so GetElement is never asked for an id
            // that is not registered.
            bool deviceBrickExists = kernel.ElementsProvider.ContainsElement(Nano3DeviceBrickId);
            if (deviceBrickExists)
            {
                DeviceBrick nano3DeviceBrick = kernel.ElementsProvider.GetElement<DeviceBrick>(Nano3DeviceBrickId);
                protocolsManager = nano3DeviceBrick.ProtocolsManager;
            }

            return protocolsManager;
        }

        /// <summary>
        /// Checks the service result.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <param name="result">The result.</param>
        /// <returns>True if the call to the service has been succeeded, false otherwise.</returns>
        public bool CheckCommunicationServiceResult(IKernel kernel, object[] result)
        {
            // Any result that is null, not exactly two elements long, or whose first element is
            // false gives false.
            bool success = false;

            if (result != null && result.Length == _ServiceResultLength)
            {
                try
                {
                    // A non-boolean first element throws InvalidCastException here. It is caught,
                    // reported and treated as failure.
                    bool isSuccess = (bool)result[_ServiceResultSuccessIndex];

                    if (isSuccess)
                    {
                        success = true;
                    }
                }
                catch (InvalidCastException)
                {
                    string errorMsg = string.Format(CultureInfo.InvariantCulture, _ErrorMsgCommunicationServiceReturnBadDataType, this.GetType().FullName, _FunctionNameCheckCommunicationServiceResult);
                    // With a null kernel the bad-type error is dropped silently.
                    if (kernel != null)
                    {
                        kernel.ServicesManager.NotifyError(ErrorLevel.ERROR, errorMsg);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// set command run state
        /// </summary>
        /// <param name="command"> ioc command</param>
        /// <param name="runState">bool value of run command state</param>
        /// <returns>the new ioc command</returns>
        public ushort SetIocCommandRunState(ushort command, bool runState)
        {
            // Only bit 0 changes, so other bits are kept. For example, 0x0006 with run true gives
            // 0x0007, and with run false it stays 0x0006.
            if (runState)
            {
                command |= _RunCommandValue;
            }
            else
            {
                // The complement is taken as an int, so the result is narrowed back to ushort. For
                // example, 0x0007 & ~0x0001 gives 0x0006.
                command = (ushort)(command & (~_RunCommandValue));
            }
            return command;
        }

        /// <summary>
        /// set command forward state
        /// </summary>
        /// <param name="command"> ioc command</param>
        /// <param name="forwardState">bool value of forward command state</param>
        /// <returns>the new ioc command</returns>
        public ushort SetIocCommandForwardState(ushort command, bool forwardState)
        {
            // Forward is the cleared state of bit 2, so forwardState true clears 0x0004 and false
            // sets it. For example, 0x0005 forward gives 0x0001.
            if (forwardState)
            {
                command = (ushort)(command & (~_ReverseCommandValue)); // set reset =0 (bit 2) for request  forward state
        
            }
            else
            {
                command |= _ReverseCommandValue; // set reset =1(bit 2) for reverse state  
            }
            return command;
        }

        /// <summary>
        /// set command reset state
        /// </summary>
        /// <param name="command"> ioc command</param>
        /// <param name="resetState">bool value of reset command state</param>
        /// <returns>the new ioc command</returns>
        public ushort SetIocCommandResetState(ushort command, bool resetState)
        {
            // Only bit 1 (0x0002) changes. For example, 0x0001 with reset true gives 0x0003.
            if (resetState)
            {
                command |= _ResetCommandValue;
            }
            else
            {
                command = (ushort)(command & (~_ResetCommandValue));
            }
            return command;
        }

        /// <summary>
        /// Check the reset command state
        /// </summary>
        /// <param name="command">the ioc command</param>
        /// <returns>True if the reset command is activated</returns>
        public bool HasCommandResetState(ushort command)
        {
            // This is true whenever bit 1 is set, whatever the other bits are. For example, 0x0003
            // gives true and 0x0005 gives false.
            return (command & _ResetCommandValue) == _ResetCommandValue;
        }

        /// <summary>
        /// Determines whether the drive is locked .
        /// </summary>
        /// <param name="systemDeviceBrick">the System Device</param>
        public bool HasLockId(SystemDeviceBrick systemDeviceBrick)
        {
            // A null device or a missing attribute counts as unlocked.
            bool hasLockId = false;

            if (systemDeviceBrick != null)
            {
                IAttribute attributeTemp = (IAttribute)systemDeviceBrick.extraDataParametersManager.GetElement(COMMAND_LOCKID);
                if (attributeTemp != null)
                {
                    // The unboxing cast needs the attribute to hold a boxed ushort exactly; any
                    // other boxed type throws InvalidCastException.
                    ushort lockId = (ushort)attributeTemp.AsObject();
                    // Any non-zero lock id counts as locked; 0 means no lock is held.
                    if (lockId != 0)
                    {
                        hasLockId = true;
                    }
                }
            }
            return hasLockId;
        }

        /// <summary>
        /// Sets the lock id .
        /// </summary>
        /// <param name="systemDeviceBrick">the System Device</param>
        /// <param name="lockId">The new lock id.</param>
        public void SetLockId(SystemDeviceBrick systemDeviceBrick, ushort lockId)
        {
            if (systemDeviceBrick != null)
            {
                // A missing attribute or a null device makes the lock id write a silent no-op.
                IAttribute attributeTemp = (IAttribute)systemDeviceBrick.extraDataParametersManager.GetElement(COMMAND_LOCKID);

                    if (attributeTemp != null)
                {
                    attributeTemp.ChangeFrom(this, lockId);
                    }
            }
        }

        /// <summary>
        /// Removes the lock id.
        /// </summary>
        public void RemoveLockId(SystemDeviceBrick systemDeviceBrick)
        {
            if (systemDeviceBrick != null)
            {
                IAttribute attributeTemp = (IAttribute)systemDeviceBrick.extraDataParametersManager.GetElement(COMMAND_LOCKID);

                if (attributeTemp != null)
                {
                        // The literal 0 is passed as an int, not a ushort; the attribute receives
                        // that type.
                        attributeTemp.ChangeFrom(this, 0);
                    }
            }
        }

        /// <summary>
        /// Sets the ioc command
        /// </summary>
        /// <param name="iocCommand">The new ioc command value</param>
        public void SetIocCommand(SystemDeviceBrick systemDeviceBrick, ushort iocCommand)
        {
            if (systemDeviceBrick != null)
            {
                // The command word is written to the ATVCommandState parameter, which is the same
                // one GetIocCommand reads back.
                IAttribute attributeTemp = (IAttribute)systemDeviceBrick.extraDataParametersManager.GetElement(COMMAND_WORD);

                if (attributeTemp != null)
                {
                        attributeTemp.ChangeFrom(this, iocCommand);
                    }
            }
        }

        /// <summary>
        /// Gets the ioc target.
        /// </summary>
        /// <param name="systemDeviceBrick">the System Device</param>
        /// <returns>the ioc target</returns>
        public ushort GetIocTarget(SystemDeviceBrick systemDeviceBrick)
        {
            // With no device or no attribute the target is 0, so the drive gets a zero speed.
            ushort attributeValue = _DefaultIocTarget;


            if (systemDeviceBrick != null)
            {
                IAttribute attributeTemp = systemDeviceBrick.extraDataParametersManager.GetAttribute(COMMAND_VALUE);

                if (attributeTemp != null)
                {
                    // The unboxing cast needs the attribute to hold a boxed ushort; any other type
                    // throws.
                    attributeValue = (ushort)attributeTemp.AsObject();
                }
            }

            return attributeValue;
        }

        /// <summary>
        /// Gets the ioc command.
        /// </summary>
        /// <returns>The ioc command.</returns>
        public ushort GetIocCommand(SystemDeviceBrick systemDeviceBrick)
        {
            // With no device or no attribute the command is 0, so no bits are set.
            ushort iocCommand = _DefaultIocCommand;
          
            if (systemDeviceBrick != null)
            {
                IAttribute attributeTemp = systemDeviceBrick.extraDataParametersManager.GetAttribute(COMMAND_WORD);

                if (attributeTemp != null)
                {
                    // The unboxing cast needs the attribute to hold a boxed ushort; any other type
                    // throws.
                    iocCommand = (ushort)attributeTemp.AsObject();
                }
            }

            return iocCommand;
        }

        /// <summary>
        /// Gets the lock id.
        /// </summary>
        /// <param name="systemDeviceBrick">the System Device</param>
        /// <returns>Lock id.</returns>
        public ushort GetIocLockId(SystemDeviceBrick systemDeviceBrick)
        {
            // The default lock id reuses the default command constant, which is 0, so a missing
            // attribute reads as no lock.
            ushort lockId = _DefaultIocCommand;

            if (systemDeviceBrick != null)
            {
                IAttribute attributeTemp = systemDeviceBrick.extraDataParametersManager.GetAttribute(COMMAND_LOCKID);
              
              if (attributeTemp != null)
                    {
                        // The unboxing cast needs the attribute to hold a boxed ushort; any other
                        // type throws.
                        lockId = (ushort)attributeTemp.AsObject();
                    }
                 }
            return lockId;
        }
        #endregion
    }
}
