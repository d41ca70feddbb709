/*
 * Runs as a cyclic device service that, on each DoExecute, reads the drive's command-panel
 * registers and a packed status word through the protocols manager and mirrors them into
 * attributes of the environment parameter model. BeforeExecute builds a name-to-attribute map of
 * the device-state parameters through Initialize, the bit decoding in UpdateStatus writes into
 * that map through ChangeAttributeValue, and EndExecute empties it, so BeforeExecute must run
 * before DoExecute. Inside the protocol lock, a non-consecutive read of the CommandPanel group
 * stores parameter values and caches ETA, ETI and HMIS. The status-and-velocity request is then
 * decoded bit by bit, and the cached registers feed the run-enable and local-stop states. After
 * the lock, the reverse-allowed command state is set from RRS and RIN, and IsLIActive tests an LI
 * assignment against the IL1I bits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.Linker;
using Nano3DriveV1DeviceServices.Common;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps3ParametersManager;

namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// Cyclic service without GUI. Every X ms, this service will :
    /// - Read ETA, ETI, HMIS of the Nano
    /// - Update all the 16 attributes on the PC from the status Register. 
    /// </summary>
    [DefaultService(true)]
    public class SynchronizeStatesDriveV1 : SynchronousService
    {
        #region Constants
        /// <summary>
        /// Passed to the base service and also set as the ServiceID of the compatibility monitor.
        /// </summary>
        private const string SERVICE_ID = "StatesSynchro";
        /// <summary>
        /// Action ID sent with the UpdateStatusAndVelocity request in DoExecute.
        /// </summary>
        public const string STATES_SYNCHRO_ACTION_ID = "SynchroStates";
        
        /// <summary>
        /// ID for environnement model.
        /// </summary>
        private const string ENVIRONEMENT_MODEL_ID = "Environment";

        /// <summary>
        /// ID for the synchronization communication service.
        /// </summary>
        private const string UPDATE_STATUS_REQUEST_ID = "UpdateStatusAndVelocity";
        private const string OBJECT_READ_REQUEST_ID = "IocReadObject";

        /// <summary>
        /// This configuration holds both the per-bit state parameters gathered into
        /// statusAttributes and the ServiceRunning parameter.
        /// </summary>
        private const string DEVICE_STATES_CONFIG = "DeviceStates";

        private const string MEMO_IN_PROGRESS = "MemoInProgress";
        private const string HIGH_POWER_SUPPLY = "HighPowerSupply";
        private const string MOTOR_RUNNING = "MotorRunning";
        private const string CURRENT_INJECTION = "CurrentInjection";
        private const string RUNNING_FORWARD = "RunningForward";
        private const string IN_FAULT = "InFault";
        private const string FAULT_DETAILS = "FaultDetails";
        private const string FAULT_RESET_ALLOWED = "FaultResetAllowed";
        private const string DEVICE_CONTROLED_BY_ANOTHER_PS3 = "DeviceControledByAnotherPS3";
        private const string DEVICE_CONTROLED_BY_PS3 = "DeviceControledByPS3";
        private const string LOCAL_MODE_FORCED = "LocalModeForced";
        private const string READY_FOR_GATING_REQUEST = "ReadyForGatingRequest";
        private const string DISABLE_VOLTA = "NotReadyForGatingRequest_DisableVolta";
        private const string DC_STOP = "NotReadyForGatingRequest_DCStop";
        private const string FAST_STOP = "NotReadyForGatingRequest_FastStop";
        private const string POWER_REMOVAL = "NotReadyForGatingRequest_PowerRemoval";
        private const string VELOCITY = "Velocity";

        private const string stopFromKeyPadHmi = "16976";
        
        private const string COMMAND_PANEL_RESET_ALLOWED_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#ATVCommandState|PRM#State_ResetAllowed|ATB#command.state";
        private const string COMMAND_PANEL_RESET_COMMAND_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#ATVCommandState|PRM#Command_Reset|ATB#command.state";
        
        private const string COMMAND_PANEL_REVERSE_ALLOWED_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.ReverseAllowed|ATB#command.state";
        private const string FAULT_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#States|CFG#DeviceStates|PRM#InFault|ATB#value";
        private const string FAULT_DISPLAY_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";
        private const string RRS_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#RRS|ATB#Value";
        private const string RIN_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#RIN|ATB#Value";
        private const string TCC_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#TCC|ATB#Value";
        private const string NST_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#NST|ATB#Value";
        private const string FST_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#FST|ATB#Value";
        private const string IL1I_VALUE =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#IL1I|ATB#Value";
        private const string COMMAND_PANEL_FORCED_LOCAL_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.LocalForcingActive|ATB#command.state";
        private const string COMMAND_PANEL_LOCAL_STOP_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.LocalStopActive|ATB#command.state";
        private const string COMMAND_PANEL_RUN_ATTRIBUTE_FULL_PATH =
            "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.State_Running|ATB#command.state";
        private const string DRIVE_ETA_ATTRIBUTE_FULL_PATH =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#ETA|ATB#mbAddress";
        private const string DRIVE_ETI_ADDRESS_FULL_PATH =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#ETI|ATB#mbAddress";
        private const byte DRIVE_ETI_ADDRESS_SIZE = 2;
        private const string DRIVE_HMIS_ADDRESS_FULL_PATH =
            "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#RAM|PRM#HMIS|ATB#mbAddress";
        protected const string CONTROL_ACTIVE_STATE =
            "MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state";
        private const byte DRIVE_HMIS_ADDRESS_SIZE = 2;
        /// <summary>
        /// UpdateStatus compares HMIS for exact equality with this value and DRIVE_HMIS_FAST_STOP;
        /// they are not used as bit masks.
        /// </summary>
        private const ushort DRIVE_HMIS_FREEWHEEL_STOP = 3;
        private const ushort DRIVE_HMIS_FAST_STOP = 8;
        private const byte UPDATE_READ_OBJECT_COUNT = 1;
        /// <summary>
        /// Destination address and port used by both ExecuteCommunicationService calls in
        /// DoExecute.
        /// </summary>
        public const byte UPDATE_READ_DESTINATION_ADDRESS = 1;
        public const byte UPDATE_READ_PORT_ID = 0;
        private const string UPDATE_READ_ACTION_ID = "UpdateRead";
        private const int UPDATE_READ_REQUEST_RESULT_INDEX = 0;
        private const int UPDATE_READ_REQUEST_DATA_INDEX = 1;
        /// <summary>
        /// Relative path of the lock ID that DoExecute sends with the status request. If the
        /// attribute does not resolve, 0 is sent instead.
        /// </summary>
        private const string LockIdPRMPath =
            "MDL#Environment|CFG#CommandStates|PRM#Command.LockId|ATB#command.value";

        /// <summary>
        /// Selects bit 12 of the cached ETI register. UpdateStatus ORs it into the local-stop
        /// decision.
        /// </summary>
        private const uint DRIVE_ETI_LOCAL_STOP_MASK = 0x1000;
        private const uint DRIVE_ETA_LOCAL_STOP_MASK = 0x0002;
        #endregion

        #region Attributes
        private DeviceBrick currentDevice;
        private CompatibilityMonitoring compatibilityMonitoring;
        
        /// <summary>
        /// The three strings below are refreshed from the drive's TCC, NST and FST parameters on
        /// every UpdateStatus. IsLIActive reads NST and FST, and they stay empty until the first
        /// status word is decoded.
        /// </summary>
        private string tccValue = "";
        private string NSTValue = "";
        private string FSTValue = "";
        private readonly IDeviceBrick systemDevice;
        private readonly DD.SysDev.Architecture.DeviceBrick deviceBrick;
        private IPs3ParametersManagerPort ps3PmPort;
        private IAttribute localStopAttrib;
        private IAttribute commandStateRunningAttrib;
        private IAttribute commandStateIsActiveAttrib;
        private IAttribute serviceRunning;
        private IAttribute synchroServiceStarted;
        private IAttribute forcedLocalAttrib;
        private IAttribute operationEnabled;
        private IAttribute etaValueAttrib;
        protected IAttribute isControlPanelActive;
        private IAttribute resetAllowedAttribute;
        private IAttribute resetCommand;
        private readonly DD.ProtMgr.Architecture.IProtocolsManagerPort protocolsManager;
        /// <summary>
        /// The ETI, HMIS and ETA Modbus addresses are resolved once in the constructor from the
        /// drive parameter model and held as uint.
        /// </summary>
        private readonly uint DRIVE_ETI_ADDRESS;
        private uint DRIVE_HMIS_ADDRESS;
        private uint DRIVE_ETA_ADDRESS;
        /// <summary>
        /// Raw ETA, ETI and HMIS register values from the last read that succeeded. They start at
        /// 0, and a failed or skipped read leaves the previous cycle's value in place.
        /// </summary>
        private ushort etaValue;
        private ushort etiValue;
        private ushort hmisValue;

        /// <summary>
        /// Parameter names looked up in the DeviceStates configuration and used as keys of
        /// statusAttributes. There are 17 names, including Velocity, so the velocity value goes
        /// through the same map as the status bits.
        /// </summary>
        private readonly string[] DEVICE_STATES = new []
                                                  {
                                                      MEMO_IN_PROGRESS,
                                                      HIGH_POWER_SUPPLY,
                                                      MOTOR_RUNNING,
                                                      CURRENT_INJECTION,
                                                      RUNNING_FORWARD,
                                                      IN_FAULT,
                                                      FAULT_DETAILS,
                                                      FAULT_RESET_ALLOWED,
                                                      DEVICE_CONTROLED_BY_ANOTHER_PS3,
                                                      DEVICE_CONTROLED_BY_PS3,
                                                      LOCAL_MODE_FORCED,
                                                      READY_FOR_GATING_REQUEST,
                                                      DISABLE_VOLTA,
                                                      DC_STOP,
                                                      FAST_STOP,
                                                      POWER_REMOVAL,
                                                      VELOCITY,
                                                  };
        /// <summary>
        /// Created in BeforeExecute, filled in Initialize and cleared in EndExecute.
        /// ChangeAttributeValue writes only names present here.
        /// </summary>
        private Dictionary<string, IAttribute> statusAttributes;
        
        #endregion
/// <summary>
/// Returns whether the logic input named by NSTValue or FSTValue is set in IL1I. Example: IL1I = 5
/// gives "0000000000000101", so LI1 is true, LI2 is false and LI3 is true. Any other parameter
/// name, and any assignment other than LI1 to LI4 (including the empty string before the first
/// UpdateStatus), returns true.
/// </summary>
bool IsLIActive(string parameter)
        {
            string LI = "";
            string LIValue = "NO";
           //LI is active or not
            if (parameter == "NST")
            {
                LIValue = NSTValue;
                IAttribute IL1IValue = ElementPath.GetAttribute(IL1I_VALUE, kernel);
                // IL1I's string form must parse as a 16-bit signed integer: text that is not
                // numeric throws FormatException, and an out-of-range value throws
                // OverflowException.
                short IL1IValueData = Int16.Parse(IL1IValue.AsString()); //fetching IL1I
                // Convert.ToString of a short gives its 16-bit two's-complement digits, so a
                // negative value already fills 16 characters and PadLeft only widens smaller
                // positive values.
                string binaryString = Convert.ToString(IL1IValueData, 2).PadLeft(16, '0');
                switch (LIValue)
                {
                    case "LI1":
                        // LIn takes the character n places from the right, which is bit n-1 of
                        // IL1I.
                        LI = binaryString.Substring(binaryString.Length - 1, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI2":
                        LI = binaryString.Substring(binaryString.Length - 2, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI3":
                        LI = binaryString.Substring(binaryString.Length - 3, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI4":
                        LI = binaryString.Substring(binaryString.Length - 4, 1);

                        if (LI == "0")
                            return false;
                        else
                            return true;
                    default:

                        return true;
                }
            }
            // Same test as the NST branch, using the FST assignment.
            if (parameter == "FST")
            {
                LIValue = FSTValue;
                IAttribute IL1IValue = ElementPath.GetAttribute(IL1I_VALUE, kernel);
                short IL1IValueData = Int16.Parse(IL1IValue.AsString()); //fetching IL1I
                string binaryString = Convert.ToString(IL1IValueData, 2).PadLeft(16, '0');
                switch (LIValue)
                {
                    case "LI1":
                        LI = binaryString.Substring(binaryString.Length - 1, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI2":
                        LI = binaryString.Substring(binaryString.Length - 2, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI3":
                        LI = binaryString.Substring(binaryString.Length - 3, 1);
                        if (LI == "0")
                            return false;
                        else
                            return true;
                    case "LI4":
                        LI = binaryString.Substring(binaryString.Length - 4, 1);

                        if (LI == "0")
                            return false;
                        else
                            return true;
                    default:

                        return true;
                }
            }
            return true;
        }     
        #region Constructors 
        /// <summary>
        /// Constructor of a cyclic synchronization service.
        /// </summary>
        /// <param name="serviceOwner">The service owner</param>
        public SynchronizeStatesDriveV1(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, (IServiceOwner)serviceOwner)
        {
            // The owner must be a DeviceBrick: the cast throws InvalidCastException otherwise.
            this.currentDevice = (DeviceBrick)serviceOwner;
            // The monitor is created once per service instance, so its InconsistentMode carries
            // over from one DoExecute cycle to the next.
            this.compatibilityMonitoring = new CompatibilityMonitoring(this.currentDevice);
            this.compatibilityMonitoring.ServiceID = SERVICE_ID;
            this.systemDevice = serviceOwner.ParentDevice;
            this.deviceBrick = (DD.SysDev.Architecture.DeviceBrick)serviceOwner;
            this.protocolsManager = this.systemDevice.ProtocolsManager;

            //ETI address
            IAttribute etiAddress =
                ElementPath.GetAttribute(
                    DRIVE_ETI_ADDRESS_FULL_PATH, 
                    this.deviceBrick.Kernel);

            // Unboxing needs the attribute to hold a boxed ushort exactly; any other boxed type
            // throws InvalidCastException here.
            this.DRIVE_ETI_ADDRESS = (ushort)etiAddress.AsObject();

            //HMIS address
            IAttribute hmisAddress =
                ElementPath.GetAttribute(
                    DRIVE_HMIS_ADDRESS_FULL_PATH,
                    this.deviceBrick.Kernel);

            // HMIS address resolved the same way as ETI; the same ushort unboxing rule applies.
            DRIVE_HMIS_ADDRESS = (ushort)hmisAddress.AsObject();

            this.etaValueAttrib = ElementPath.GetAttribute(
                    DRIVE_ETA_ATTRIBUTE_FULL_PATH,
                    this.deviceBrick.Kernel);

            // The ETA attribute is kept in etaValueAttrib as well as being used for its address.
            this.DRIVE_ETA_ADDRESS = (ushort) etaValueAttrib.AsObject();

            // Resolved through the system device's extra-data manager with a relative path, once
            // at construction.
            this.isControlPanelActive = systemDevice.ExtraDataParametersManager.GetAttribute(CONTROL_ACTIVE_STATE);
        }

        #endregion

        #region SynchronousService Methods

        /// <summary>
        /// Applicative initialization before DoExecute method.
        /// </summary>
        /// <returns>True for successfull initialization else false.</returns>
        public override bool BeforeExecute()
        {
            // 16 is only the starting capacity; the 17 state names make the dictionary grow. A
            // fresh dictionary on each start keeps Initialize's Add calls from meeting keys left
            // by an earlier run.
            this.statusAttributes = new Dictionary<string, IAttribute>(16);

            // The result is false when the extra-data manager or the Environment model is missing,
            // or when any state name does not resolve.
            bool result = this.Initialize();

            return result;
        }

        public override void EndExecute()
        {
            // After this, every ChangeAttributeValue call finds no key and writes nothing until
            // BeforeExecute runs again.
            this.statusAttributes.Clear();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initialize all what requires for this service.
        /// </summary>
        private bool Initialize()
        {
            bool isValid = false;
            IParametersManagerPort parametersManagerPort = this.systemDevice.ExtraDataParametersManager;

            if (parametersManagerPort != null)
            {
                IModel environmentModel = parametersManagerPort.GetModel(ENVIRONEMENT_MODEL_ID);

                if (environmentModel != null)
                {
                    // These chained lookups expect each configuration and parameter to exist; a
                    // missing one makes a chained call throw instead of returning false.
                    this.serviceRunning = environmentModel.GetConfiguration(DEVICE_STATES_CONFIG).GetParameter("ServiceRunning").GetAttribute("value");
                    this.synchroServiceStarted = environmentModel.GetConfiguration("ApplicativeStates").GetParameter("SynchroServiceStarted").GetAttribute("value");
                    IConfiguration atvCommandStateConfiguration = environmentModel.GetConfiguration("ATVCommandState");
                    this.localStopAttrib = atvCommandStateConfiguration.GetParameter("State_LocalStopActive").GetAttribute("command.state");
                    this.commandStateRunningAttrib = atvCommandStateConfiguration.GetParameter("State_Running").GetAttribute("command.state");
                    this.forcedLocalAttrib = atvCommandStateConfiguration.GetParameter("State_LocalForcingActive").GetAttribute("command.state");
                    this.operationEnabled = atvCommandStateConfiguration.GetParameter("State_RunCommandEnabled").GetAttribute("command.state");
                    this.commandStateIsActiveAttrib = atvCommandStateConfiguration.GetParameter("State_IsConnected").GetAttribute("command.state");

                    IConfiguration deviceStatesConfiguration = environmentModel.GetConfiguration(DEVICE_STATES_CONFIG);
                    bool all = true;
                    // Names that do not resolve are skipped, so the names that do resolve are
                    // still mapped and updated even when Initialize returns false.
                    foreach (string stateName in this.DEVICE_STATES)
                    {
                        IParameter parameter = deviceStatesConfiguration.GetParameter(stateName);
                        if (parameter != null)
                        {
                            IAttribute stateAttribute = parameter.GetAttribute("value");
                            this.statusAttributes.Add(stateName, stateAttribute);
                        }
                        else
                        {
                            all = false;
                        }
                    }
                    isValid = all;

                }
            }

            // The as-cast yields null when the parameters manager does not implement that port.
            // This assignment happens whether or not validation passed.
            this.ps3PmPort = this.deviceBrick.ParametersManager as IPs3ParametersManagerPort;

            return isValid;
        }
        /// <summary>
        /// Returns {true} unless the status request itself returns null, which gives {false}. A
        /// protocol timeout or a failed lock skips all communication but still returns {true} and
        /// still updates reverse-allowed.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            ushort lockId = 0;
            object[] returnValue = new object[] {true};

          
            IAttribute lockIdAttribute = this.systemDevice.ExtraDataParametersManager.GetAttribute(LockIdPRMPath);
            
            if (lockIdAttribute != null)
            {
                // This unboxing needs the lock ID to be stored as a ushort.
                lockId = (ushort)lockIdAttribute.AsObject();
            }

            IGroup commandPannelParameterGroup =
                this.deviceBrick.parametersManager.GetModel("DeviceParameters").GetGroup("CommandPanel");

            // addressList and parameters are parallel arrays in the group's enumeration order. The
            // read reply is matched back to them by position.
            int groupCount = commandPannelParameterGroup.GetParameters().Count;
            ushort[] addressList = new ushort[groupCount];
            ushort address = 0;
            int count = 0;
            IParameter[] parameters = new IParameter[groupCount];
            foreach (IParameter parameter in commandPannelParameterGroup.GetParameters())
            {
                // Each CommandPanel parameter must carry an mbAddress attribute holding a boxed
                // ushort; otherwise this line throws.
                address = (ushort)parameter.GetAttribute("mbAddress").AsObject();
                addressList[count] = address;
                parameters[count] = parameter;
                count++;
            }
            //-------------------ETI,HMIS,ETA Modifications--------------------------//
            //Reading ETA Register separately from non consecutive addresses
            if (!this.protocolsManager.IsInTimeout())
            {
                const string ACTION_ID = "RefreshParams";
                // When the lock cannot be taken, the whole exchange is skipped for this cycle and
                // the cached registers keep their old values.
                if (this.protocolsManager.LockProtocol())
                {
                    try
                    {
                        object[] readResult = this.protocolsManager.ExecuteCommunicationService(
                                "NonConsecutiveRead",
                                UPDATE_READ_DESTINATION_ADDRESS,
                                UPDATE_READ_PORT_ID,
                                ACTION_ID, //Action Id
                                addressList); // for ETA,ETI and HMIS

                        //Sample read result structure : { true , {{true out of multireadrequest, 170}} }
                        if (readResult != null && readResult.Length == 2)
                        {
                            // Outer reply shape: element 0 tells whether data came back, and
                            // element 1 holds one {executed, value} pair per requested address.
                            bool hasData = (bool) readResult[0];
                            if (hasData)
                            {
                                object[] returnValues = (object[]) readResult[1];
                                // Index i is used straight into parameters, so the reply must hold
                                // no more entries than the group has parameters and must keep
                                // their order.
                                for (int i = 0; i < returnValues.Length; i++)
                                {
                                    
                                    object[] parameterResult = (object[])returnValues[i];
                                    if (parameterResult != null && parameterResult.Length == 2)
                                    {
                                        bool requestExecuted = (bool)parameterResult[0];
                                        if (requestExecuted)
                                        {
                                            ushort returnData = (ushort)parameterResult[1];
                                            // Each register value is written to its parameter's
                                            // Value before the ETA, ETI and HMIS values are cached
                                            // for UpdateStatus.
                                            parameters[i].GetAttribute("Value").ChangeFrom(this,returnData);
                                            if (parameters[i].Id.Equals("ETA"))
                                                this.etaValue = returnData;
                                            if (parameters[i].Id.Equals("ETI"))
                                                this.etiValue = returnData;
                                            if (parameters[i].Id.Equals("HMIS"))
                                            {
                                                this.hmisValue = returnData;
                                                // SynchroServiceStarted becomes true on the first
                                                // cycle that reads HMIS; no shown code sets it back
                                                // to false.
                                                this.synchroServiceStarted.ChangeFrom(this, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // This pass runs after the read, even when the read returned no data, so
                        // it works on whatever values the parameters already hold.
                        foreach (IParameter param in commandPannelParameterGroup.GetParameters())
                        {
                            if (param.Id == "LFT")
                            {

                                IAttribute fault = ElementPath.GetAttribute(FAULT_PATH, kernel);
                                IAttribute faultdisplay = ElementPath.GetAttribute(FAULT_DISPLAY_PATH, kernel);
                                // If InFault is set, the current-fault display takes LFT's
                                // displayed value; otherwise it takes LFT's displayed factory
                                // value.
                                bool faultBool = fault.AsBoolean();
                                if (faultBool)
                                {

                                    faultdisplay.ChangeFrom(this, param.GetAttribute("DisplayedValue").AsString());
                                }
                                else
                                {

                                    faultdisplay.ChangeFrom(this, param.GetAttribute("DisplayedFactoryValue").AsString());
                                    
                                
                                }
                            }



                            // Writes each parameter's current Value back to itself through
                            // ChangeFrom, with this service as the source of the change.
                            param.GetAttribute("Value").ChangeFrom(this,param.GetAttribute("Value").AsObject());
                        }

                        // The lock ID read at the start of the cycle is sent as the request
                        // argument.
                        object[] statusState = this.protocolsManager.ExecuteCommunicationService(
                                UPDATE_STATUS_REQUEST_ID,
                                UPDATE_READ_DESTINATION_ADDRESS,
                                UPDATE_READ_PORT_ID,
                                STATES_SYNCHRO_ACTION_ID,
                                lockId);

                        // Only a null reply marks the cycle as failed; a reply with no data, or of
                        // the wrong shape, keeps the {true} result.
                        if (statusState == null)
                        {
                            returnValue = new object[] { false };
                        }

                        if (statusState != null && statusState.Length == 2)
                        {
                            bool hasData = (bool) statusState[0];
                            if (hasData)
                            {
                                object[] status = (object[]) statusState[1];

                                if (status != null && status.Length == 2)
                                {
                                    // The inner pair must hold a boxed uint status word, then a
                                    // boxed ushort velocity; other boxed types throw
                                    // InvalidCastException.
                                    uint newStatus = (uint) status[0];
                                    // Decoding the status word also refreshes local-stop,
                                    // forced-local and run-enable from the ETA, ETI and HMIS
                                    // values cached just above.
                                    this.UpdateStatus(newStatus);

                                    ushort velocity = (ushort)status[1];
                                    this.ChangeAttributeValue(VELOCITY, velocity);
                                }
                            }
                        }

                        //-----------------Controlled by another PS3 message code
                        if (!protocolsManager.IsInTimeout()) //global timeout
                        {
                            // An empty InconsistentMode starts a check, and a non-empty one shows
                            // the question box. A check that finds an inconsistency can therefore
                            // show the box in the same cycle.
                            if (this.compatibilityMonitoring.InconsistentMode == "")
                            {
                               this.compatibilityMonitoring.LaunchCompatibilityCheck();
                            }
                            if (this.compatibilityMonitoring.InconsistentMode != "")
                            {
                                    this.compatibilityMonitoring.ShowQuestionBox();
                            }
                        }
                    }
                    finally
                    {
                        // The lock is released even when a cast or a communication call throws
                        // inside the try block.
                        this.protocolsManager.ReleaseProtocolLock();
                    }

                }
            }

            //Changing the state of the reverse command based on the drive setting input vs the Mapping relay
            IAttribute reverseAllowed =
                ElementPath.GetAttribute(
                    COMMAND_PANEL_REVERSE_ALLOWED_ATTRIBUTE_FULL_PATH,
                    kernel);
            IAttribute forwardAllowed =
                ElementPath.GetAttribute(
                    "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.ForwardAllowed|ATB#command.state",
                    kernel);

            IAttribute forwardState =
                ElementPath.GetAttribute(
                    "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.ForwardState|ATB#command.state",
                    kernel);

            IAttribute reversedState =
                ElementPath.GetAttribute(
                    "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#CommandStates|PRM#Command.ReverseState|ATB#command.state",
                    kernel);

            // RRS and RIN are read from the drive parameter model on every cycle, whether or not
            // communication ran.
            IAttribute rrs =
                ElementPath.GetAttribute(
                    RRS_VALUE,
                    kernel);

            IAttribute rin =
                ElementPath.GetAttribute(
                    RIN_VALUE,
                    kernel);

            // Reverse is allowed while RRS is assigned and RIN is not 1, and cleared otherwise.
            // Both values must be boxed shorts.
            if ((short)rrs.AsObject() != 0 && (short)rin.AsObject() != 1)
            {
                reverseAllowed.ChangeFrom(this, true);
            }
            else
            {
                reverseAllowed.ChangeFrom(this, false);
            }
            //--------------------------------------------------------------------------//
            return returnValue;
        }

        
        /// <summary>
        /// Decodes the status word from bit 0 upward by shifting one mask. Example: 0x2204 sets
        /// bits 2, 9 and 13, so MotorRunning, LocalModeForced and FastStop are true. RunningForward
        /// is true because bit 4 is clear, ReadyForGatingRequest is true because bit 10 is clear,
        /// and forced-local is true because bits 7 and 8 are clear.
        /// </summary>
        private void UpdateStatus(uint newStatus)
        {
            uint mask = 1;

            bool status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(MEMO_IN_PROGRESS, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(HIGH_POWER_SUPPLY, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(MOTOR_RUNNING, status);
            
            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(CURRENT_INJECTION, status);
            // Run-enable needs ETA bit 2 set and status bit 3 (current injection) clear. Before
            // any ETA read, etaValue is 0, so it stays false.
            this.operationEnabled.ChangeFrom(this, this.GetETAValue() && !status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);

            // RunningForward is the inverse of bit 4: a clear bit means forward.
            status = !status;

            this.ChangeAttributeValue(RUNNING_FORWARD, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(IN_FAULT, status);
            mask <<= 1;
            // Reset-allowed needs both bit 5 (in fault) and bit 6; a set bit 6 on its own gives
            // false.
            bool resetAllowed = status && this.GetBoolean(mask, newStatus);
            // The command-panel attribute is resolved once and cached. If it does not resolve, the
            // lookup is tried again on the next call and the write is skipped.
            if (resetAllowedAttribute == null)
            {
                this.resetAllowedAttribute =
                   ElementPath.GetAttribute(
                       COMMAND_PANEL_RESET_ALLOWED_ATTRIBUTE_FULL_PATH,
                       kernel);
            }
            
            if (this.resetAllowedAttribute != null)
            {
                this.resetAllowedAttribute.ChangeFrom(this, resetAllowed);
            }
            
            uint faultDetailsMask = 0x0060u;
            // Bits 5 and 6 become a value from 0 to 3. Example: status 0x60 gives 3, and status
            // 0x40 gives 2 while InFault stays false.
            uint faultDetails = (faultDetailsMask & newStatus) >> 5;
            this.ChangeAttributeValue(FAULT_DETAILS, faultDetails);
            // The mask still selects bit 6 here, so FaultResetAllowed is the raw bit and not the
            // fault-gated value above.
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(FAULT_RESET_ALLOWED, status);

            mask <<= 1;
            //Header bit7
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(DEVICE_CONTROLED_BY_ANOTHER_PS3, status);
            // forcedLocal is true only when neither bit 7 nor bit 8 is set and bit 9 (local forced) is.
            bool forcedLocal = !status;

            mask <<= 1;
            //Header bit8
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(DEVICE_CONTROLED_BY_PS3, status);
            forcedLocal = forcedLocal && !status;

            mask <<= 1;
            //Header bit9
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(LOCAL_MODE_FORCED, status);

            mask <<= 1;
            forcedLocal = forcedLocal && status;
            // A true forced-local state is written only while the command panel reports it is
            // connected; a false one is always written.
            if (forcedLocal)
            {
                if (this.commandStateIsActiveAttrib.AsBoolean())
                {
                    this.forcedLocalAttrib.ChangeFrom(this, forcedLocal);
                }
            }
            else
            {
                this.forcedLocalAttrib.ChangeFrom(this, forcedLocal);
            }

            bool readyForGatingRequest = this.GetBoolean(mask, newStatus);
            // ReadyForGatingRequest is the inverse of bit 10.
            status = !readyForGatingRequest;
            this.ChangeAttributeValue(READY_FOR_GATING_REQUEST, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(DISABLE_VOLTA, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(DC_STOP, status);

            mask <<= 1;
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(FAST_STOP, status);

            mask <<= 1;
            // Local stop starts from bit 13 (fast stop) and is then ORed with ETI bit 12 and with
            // HMIS equal to DRIVE_HMIS_FREEWHEEL_STOP or DRIVE_HMIS_FAST_STOP.
            bool disableService = status;


            bool localStopFromEti = this.GetBoolean(DRIVE_ETI_LOCAL_STOP_MASK, this.etiValue);
            disableService = disableService ? true : localStopFromEti;

            bool localStopFromHmis = (this.hmisValue == DRIVE_HMIS_FREEWHEEL_STOP) || (this.hmisValue == DRIVE_HMIS_FAST_STOP);
            disableService = disableService ? true : localStopFromHmis;
           // These reads refresh the assignments that IsLIActive tests; they do not affect the
           // decoding in this method.
           tccValue= ElementPath.GetAttribute(TCC_VALUE, kernel).AsString();
            NSTValue= ElementPath.GetAttribute(NST_VALUE, kernel).AsString();
            FSTValue= ElementPath.GetAttribute(FST_VALUE, kernel).AsString();
            // Local stop is reported only while the command state says the drive is running. When
            // it is not, the attribute is set to false whatever the stop sources say.
            disableService = disableService && commandStateRunningAttrib.AsBoolean();
            localStopAttrib.ChangeFrom(this, disableService);

            mask <<= 1;
            // The mask has reached bit 14 here, the last bit decoded.
            status = this.GetBoolean(mask, newStatus);
            this.ChangeAttributeValue(POWER_REMOVAL, status);
        }

        /// <summary>
        /// Changes a value of the Nano Attribute.
        /// </summary>
        /// <param name="attributeId">Attribut Id</param>
        /// <param name="value">The value to change</param>
        private void ChangeAttributeValue(string attributeId, object value)
        {
            // Names missing from the map, such as those that failed to resolve in Initialize or
            // all names after EndExecute, are ignored. A null map, before BeforeExecute has run,
            // throws.
            if (this.statusAttributes.ContainsKey(attributeId))
            {
                this.statusAttributes[attributeId].ChangeFrom(this, value);
            }
        }

        /// <summary>
        /// Returns the nano state value for the mask.
        /// </summary>
        /// <param name="mask">The bit mask.</param>
        /// <param name="value">value to test.</param>
        /// <returns>True if the bit is 1 else false</returns>
        private bool GetBoolean(uint mask, uint value)
        {
            bool result;
            // The result is true when any bit of the mask is set in value, so a mask with several
            // bits acts as an OR.
            if ((value & mask) != 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
        private bool GetETAValue()
        {
            // Tests bit 2 (value 4) of the last ETA register read.
            return this.GetBoolean(4u, this.etaValue);
        }

        /// <summary>
        /// Joins two bytes high byte first: {0x12, 0x34} gives 0x1234 = 4660. Bytes after index 1
        /// are ignored, and fewer than two bytes throws IndexOutOfRangeException.
        /// </summary>
        public Int32 ConvertToInt(Byte[] inTwoBytePassword)
        {
            Int32 ResultHead = inTwoBytePassword[0];
            Int32 ResultTail = inTwoBytePassword[1];
            ResultHead <<= 8;

            return ResultHead + ResultTail;
        }
        #endregion
    }
}
