/*
 * Uploads the drive's parameter files into the device model and keeps the status-bar attributes up
 * to date while it does so. DoExecute reads the downgraded-communication and compatibility
 * attributes and may refuse, ask the user or reset the model to factory settings before calling
 * LaunchUpload. LaunchUpload connects, unlocks protection through the device tree, runs the base
 * transfer, relocks, reads the CGTY word and disconnects, then copies attribute values between
 * model configurations according to that word. The TransfertDeviceConfiguration override lists the
 * device files, adds faultFile, and writes each uploaded buffer into the model while consistency
 * is disabled.
 */
using System;
using System.Windows.Forms;
using ArchitectureLayer.Architecture.Attributes;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using Nano3DriveV1DeviceServices.Common;
using ParametersManager.Architecture;
using ParametersManager.Tools;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Upload
{
    ///<summary>
    /// Basic Upload Service Drive V1
    ///</summary>
    [DefaultServiceAttribute(true)]
    public class BasicUploadDriveV1 : BasicTransferService
    {
        #region Constants Definition

        /// <summary>
        /// Function name to be used to launch the UploadErrorDialogBox panel
        /// </summary>
        private const string _FunctionNameDisplayComplexDialogBox = "DisplayComplexDialogBox";

        #endregion

        private const string _ErrorMsgCanNotGetAFunctionsManagerBrick = "{0}-{1} : can not get a functions manager brick";

        ///<summary>
        /// Service identifier
        ///</summary>
        private readonly string serviceId = string.Empty;

        /// <summary>
        /// Object address that GetDeviceFirmwareVersion requests through ReadIdentificationObject;
        /// word VSPE_INDEX of the reply is the one formatted.
        /// </summary>
        private const byte DRIVE_SERIAL_NUMBER_ADDRESS = 0x80;

        // Altivar Serial Port Electrical Interface index.
        private const int VSPE_INDEX = 2;

        private const string GET_OBJECT = "ReadIdentificationObject";

        // Altivar serial port address
        private const byte SYSTEM_DEVICE_ADD = 0x01;

        // Port id
        private const byte PORT_ID = 0;

        // Modbus action name
        private const string READ_OBJECT_ACTION_ID = "ReadObjectAction";

        /// <summary>
        /// Values compared with the DowngradedMode attribute. Only _DOWNLOAD_ONLY_MODE is tested,
        /// and it blocks the upload when communication is downgraded.
        /// </summary>
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";

        /// <summary>
        /// Values of the CompatibilityMode attribute. _NUTRAL_CMPT_MODE skips the question box, the
        /// others select the message in ShowQuestionBox, and _DEVICE_INCONST_CMPT_MODE also
        /// triggers a factory reset before the upload.
        /// </summary>
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";

        /// <summary>
        /// Configuration names; LaunchUpload uses index 1 (Conf1) and index 2 (RAM) as copy source
        /// and destination.
        /// </summary>
        private static readonly string[] _DEVICE_CONFIG = new string[3] {"Conf0", "Conf1", "RAM"};

        /// <summary>
        /// Status attribute paths in the system device extra-data model, read afresh on each call
        /// by DowngradedCom, DowngradedMode and CompatibilityMode.
        /// </summary>
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|"
                                                 + "CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";

        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|"
                                                  + "CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";

        private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|"
                                                     + "CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";

        /// <summary>
        /// Arguments of the IocReadObject call in LaunchUpload, which reads one two-byte object at
        /// the CGTY parameter address from destination 1, port 0.
        /// </summary>
        private const string _ReadObjectCommunicationServiceId = "IocReadObject";
        public const byte _DestinationAddress = 1;
        private const byte _NbObject = 1;
        public const byte _PortId = 0;
        private const byte _TotalObjectsSize = 2;
        private const uint _CGTYParameterAddress = 8003u;

        private const string UPLOAD_DEVICE_SERVICE_ID = "UploadBasicDevice";
        private const string ACTION_ID = "UploadDriveV1";
        private const string _ATTRIBUTE_USERFSVALUE = "UserFactoryValue";
        private const string _ATTRIBUTE_VALUE = "Value";
        private const string _ATTRIBUTE_DEFAULT_VALUE = "FactoryValue";
        private const string CONNECT_ACTION = "ConnectToDevice";
        private const string CREATE_ONLINE_ACTION = "CreateProjectOnlineAction";
        /// <summary>
        /// Element path of the parameters manager brick fetched in the constructor; DoExecute
        /// factory-resets that brick when it is a Ps3 brick and the device is inconsistent.
        /// </summary>
        private const string BRICK_PATH = "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel";
        private const string MODEL_ID = "DeviceParameters";
        private const string CONFIGURATION_ID = "RAM";
        private const string PARAMETER_ID = "CGTY";
        private const string VALUE_ID = "Value";

        ///<summary>
        /// Action identifier
        ///</summary>
        protected string actId;

        private ParametersManagerBrick pmBrick;
        private readonly IDeviceBrick currentDevice;
        private readonly DeviceBrick systemDevice;

        /// <summary>
        /// Reused by LaunchUpload, which resets it, gives it one attribute pair and then uses it
        /// for a single configuration copy per upload.
        /// </summary>
        private readonly ParametersManagerElementCopier modelCopier = new ParametersManagerElementCopier();
        /// <summary>
        /// Bytes parsed into faultFile by the constructor; the resulting id is appended to every
        /// uploaded file list.
        /// </summary>
        private readonly byte[] faultFileBuffer = new byte[] { 0, 0, 0, 2 };
        private readonly FileId faultFile = new FileId();

        /// <summary>
        /// PreUpload parameter list
        /// </summary>
        public System.Collections.Generic.IList<IParameter> preUploadParamList = new System.Collections.Generic.List<IParameter>();

        /// <summary>
        /// The root device is resolved before the parameters manager brick because the brick is
        /// looked up through the root device's kernel. preUploadParamList receives rsmiParam and
        /// tunParam, which PreUpload reads before the files.
        /// </summary>
        public BasicUploadDriveV1(DD.SysDev.Architecture.IDeviceBrick serviceOwner)
            : base(UPLOAD_DEVICE_SERVICE_ID, serviceOwner)
        {
            this.serviceId = UPLOAD_DEVICE_SERVICE_ID;
            this.currentDevice = serviceOwner;

            this.faultFile.FromBuffer(this.faultFileBuffer, 0);
            this.systemDevice = (DeviceBrick)GetRootDevice((DeviceBrick)this.currentDevice);
            this.pmBrick = systemDevice.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);


            this.preUploadParamList.Add(this.rsmiParam);
            this.preUploadParamList.Add(this.tunParam);
        }

        /// <summary>
        /// Follows ParentDevice links until a device has no parent or is its own parent, and
        /// returns that device; a brick with no parent is returned as it is.
        /// </summary>
        protected IDeviceBrick GetRootDevice(DeviceBrick deviceBrick)
        {
            IDeviceBrick result = deviceBrick;
            while ((result.ParentDevice != null) && (result.ParentDevice != result))
            {
                result = result.ParentDevice;
            }

            return result;
        }

        /// <summary>
        /// Runs the base checks first and returns their result unchanged; the status-bar label is
        /// set whatever that result is.
        /// </summary>
        public override bool BeforeExecute()
        {
            bool result = base.BeforeExecute();
            this.currentOperationLabelAttribute = (StringAttribute)this.systemDevice.ExtraDataParametersManager.
                                                                       GetAttribute(CURRENTOPERATION_LABEL);
            this.currentOperationLabelAttribute.ChangeFromString(this, Properties.Resources.UploadingParameters);
            return result;
        }

        /// <summary>
        /// Fetches the label attribute again instead of relying on the field, then clears it before
        /// the base EndExecute runs.
        /// </summary>
        public override void EndExecute()
        {
            this.currentOperationLabelAttribute = (StringAttribute)this.systemDevice.ExtraDataParametersManager.
                                                                       GetAttribute(CURRENTOPERATION_LABEL);
            this.currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
            base.EndExecute();
        }

        private StringAttribute currentOperationLabelAttribute;
        private StringAttribute warningLabelAttribute;
        private Int16Attribute progressBarValueAttribute;
        private IAttribute settingsPanelStatusLabelAttribute;

        private const string WARNINGLABEL_PATH =
         "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private const string CURRENTOPERATION_LABEL =
          "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private const string PROGRESSBARVALUE_PATH =
            "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";
        private const string SETTINGSPANELSTATUS_LABEL =
            "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SettingPanelStatus";

        protected override object[] DoExecute(params object[] arguments)
        {
            // The default result {false, null} is returned when the upload is refused for
            // DOWNLOAD_ONLY mode; LaunchUpload may replace it with null when it cannot connect or
            // unlock.
            object[] resultArguments = new object[] { false, null };
            this.currentOperationLabelAttribute = (StringAttribute)this.systemDevice.ExtraDataParametersManager.
                                                                       GetAttribute(CURRENTOPERATION_LABEL);
            this.warningLabelAttribute = (StringAttribute)this.systemDevice.ExtraDataParametersManager.GetAttribute(
                                                                                                                    WARNINGLABEL_PATH);
            this.currentOperationLabelAttribute.ChangeFromString(this, Properties.Resources.UploadParameters);
            this.warningLabelAttribute.ChangeFromString(this, Properties.Resources.Upload_Warning);
            this.progressBarValueAttribute =
                (Int16Attribute)this.systemDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);

            // Applicative environment model of the system device module for this kernel domain;
            // LaunchUpload reads the current use case from it to decide whether to relock.
            var almApplicativeEnvModelPath = kernel.DomainId
                                             + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

            var almApplicativeEnvironmentPm =
                this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                    almApplicativeEnvModelPath);

            // With downgraded communication in DOWNLOAD_ONLY mode, only an error is notified: no
            // upload or reset happens, and the status bar is cleared below.
            if ((DowngradedCom() == true) && (DowngradedMode() == _DOWNLOAD_ONLY_MODE))
            {
                this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Behaviour,
                                                        Properties.Resources.ERROR_UPLOAD_ABORTED_FIRMWARE_VERSION);
            }
            else
            {
                string compMode = CompatibilityMode();
                // Question: Upload Anyway?
                if (DowngradedCom() == true && CompatibilityMode() != _NUTRAL_CMPT_MODE)
                {
                    if (ShowQuestionBox(this.serviceId, CompatibilityMode()) == false)
                    {
                        resultArguments[0] = false;
                        this.currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
                        this.progressBarValueAttribute.ChangeFromString(this, "0");
                        this.warningLabelAttribute.ChangeFromString(this, string.Empty);
                        return resultArguments;
                    }
                }
                // This reset does not depend on DowngradedCom. Whenever the mode is
                // DEVICE_INCONSISTENT and the brick is a Ps3 brick, the model is reset to factory
                // settings with consistency off, and consistency is switched back on in finally.
                // If DisableConsistency returns false, no reset happens.
                if (compMode == _DEVICE_INCONST_CMPT_MODE &&
                    pmBrick is Ps3ParametersManager.Ps3ParametersManagerBrick)
                {
                    var pm = pmBrick as Ps3ParametersManager.Ps3ParametersManagerBrick;
                    if (pm.DisableConsistency())
                    {
                        try
                        {
                            pm.ResetToFactorySettings();
                        }
                        finally
                        {
                            pm.EnableConsistency();
                        }
                    }

                }

                resultArguments = this.LaunchUpload(arguments, almApplicativeEnvironmentPm);
            }
            // Reached after the DOWNLOAD_ONLY refusal and after LaunchUpload: clears the labels,
            // sets the progress bar to zero, and stamps the settings panel status with the local
            // long time.
            this.currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
            this.progressBarValueAttribute.ChangeFromString(this, "0");
            this.warningLabelAttribute.ChangeFromString(this, string.Empty);
            // The settings panel attribute comes from systemDeviceBrick and is written only when
            // it is found.
            this.settingsPanelStatusLabelAttribute = (StringAttribute)systemDeviceBrick.ExtraDataParametersManager.GetElement(SETTINGSPANELSTATUS_LABEL);
            if (null != this.settingsPanelStatusLabelAttribute)
            {
                DateTime timeStamp = DateTime.Now;
                this.settingsPanelStatusLabelAttribute.ChangeFromString(this, timeStamp.ToLongTimeString());
            }

            return resultArguments;
        }

        /// <summary>
        /// Retrieve the Drive firmware version installed on the external device
        /// </summary>
        /// <returns>Device Firmware version</returns>
        private string GetDeviceFirmwareVersion()
        {
            // Formats word VSPE_INDEX (index 2) of the words read at DRIVE_SERIAL_NUMBER_ADDRESS.
            ushort[] result = this.GetUShortValues(DRIVE_SERIAL_NUMBER_ADDRESS);
            string deviceFirmwareVersion = this.FormatVersionToString(result[VSPE_INDEX]);

            return deviceFirmwareVersion;
        }

        private const string firmwarePath = "MDL#Topology|CFG#Drive_Temp|" +
                                            "PRM#Drive_Identification|ATB#Drive_Firmware Version";

        /// <summary>
        /// Retrieve the DTM firmware version
        /// </summary>
        /// <returns>DTM Firmware version</returns>
        private string GetDTMFirmwareVersion()
        {
            // Reads the firmware version attribute of the topology model as text, without
            // contacting the device.
            IAttribute firmwareVersion =
                (IAttribute)this.systemDevice.ParametersManager.GetElement(firmwarePath);

            return firmwareVersion.AsString();
        }

        /// <summary>
        /// Returns null when the connection fails. It returns a one-element array when the read
        /// fails or its payload cannot be converted, and the converted words otherwise. Disconnect
        /// runs after every read.
        /// </summary>
        private ushort[] GetUShortValues(byte address)
        {
            ushort[] result = null;
            object[] connectResult = this.protocolsManager.Connect();
            // A null, empty or false connect reply skips both the read and Disconnect, and returns
            // null.
            if (connectResult != null && connectResult.Length > 0)
            {
                if ((bool)connectResult[0])
                {
                    object[] retArgs = this.protocolsManager.ExecuteCommunicationService(GET_OBJECT, new object[] { SYSTEM_DEVICE_ADD, PORT_ID, READ_OBJECT_ACTION_ID, address, _NbObject });
                    if (retArgs != null && retArgs.Length == 2)
                    {
                        // Only a successful reply whose payload is an object[] is decoded, and the
                        // bytes are taken from that payload's second element.
                        if ((((bool)retArgs[0])) &&
                            (retArgs[1].GetType() == typeof(object[])))
                        {
                            try
                            {
                                // The inner catch turns a bad cast or a null element into a
                                // one-element array; the finally disconnects in both cases.
                                try
                                {
                                    var oArgs = (object[])retArgs[1];
                                    result = this.ByteToShort((byte[])oArgs[1]);
                                }
                                catch (Exception)
                                {
                                    result = new ushort[1];
                                }
                            }
                            finally
                            {
                                this.protocolsManager.Disconnect();
                            }
                        }
                        else
                        {
                            this.protocolsManager.Disconnect();
                        }
                    }
                    else
                    {
                        this.protocolsManager.Disconnect();
                    }

                    // ByteToShort returns null for an empty or odd-length buffer, and the other
                    // branches leave result null, so a read that connects but fails always ends
                    // here as new ushort[1], a single 0.
                    if (result == null)
                    {
                        result = new ushort[1];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Format production version to string (V1.1IE03)
        /// </summary>
        /// <param name="productVersionCoupled">Product version</param>
        /// <returns>String production version</returns>
        public string FormatVersionToString(ushort productVersionCoupled)
        {
            string result;

            // Only the high byte is used: its high nibble becomes the major version and its low
            // nibble the minor version, both printed in hex. For example, 0x12AB has high byte
            // 0x12 and gives "V1.2IEXX", and 0xA0FF gives "VA.0IEXX".
            byte mostSignificantByte = this.GetMostSignificantByte(productVersionCoupled);
            byte leastSignificantByte = this.GetLeastSignificantByte(productVersionCoupled);

            // byte is a section of the constituents of the version. for example B is taken from V1.1IE0B
            byte majorVersion = (byte)((mostSignificantByte >> 4) & 0xF);
            byte minorVersion = (byte)(mostSignificantByte & 0xF);

            result = "V" + majorVersion.ToString("X") + "." + minorVersion.ToString("X") + "IEXX";

            return result;
        }

        /// <summary>
        /// Return the Least significant value of a short
        /// </summary>
        /// <param name="code">UShort value to convert</param>
        /// <returns>Least significant byte value</returns>
        public byte GetLeastSignificantByte(ushort code)
        {
            // Masking keeps bits 0 to 7; for example, 0x12AB gives 0xAB.
            return (byte)(code & 0xFF);
        }

        /// <summary>
        /// Return the Most significant value of a short
        /// </summary>
        /// <param name="code">UShort value to convert</param>
        /// <returns>Most significant byte value</returns>
        public byte GetMostSignificantByte(ushort code)
        {
            // Shifting drops the low byte; for example, 0x12AB gives 0x12.
            return (byte)(code >> 8);
        }

        /// <summary>
        /// Return a byte from 2 bytes
        /// </summary>
        /// <param name="bytesArray">Bytes to convert</param>
        /// <returns>Short converted</returns>
        public ushort[] ByteToShort(byte[] bytesArray)
        {
            ushort[] result = null;
            // Empty or odd-length input returns null rather than a partial array. Otherwise the
            // byte pairs (0,1), (2,3) and so on become words through GetWord, so 6 bytes give 3
            // words.
            if (bytesArray.Length > 0 && (bytesArray.Length % 2 == 0))
            {
                int shortsMaxCount = bytesArray.Length / 2;
                result = new ushort[shortsMaxCount];

                for (int i = 0; i < shortsMaxCount; i++)
                {
                    result[i] = GetWord(bytesArray[i * 2], bytesArray[(i * 2) + 1]);
                }
            }

            return result;
        }

        /// <summary>
        /// Show user UserQuestionDialogBox
        /// </summary>
        /// <param name="currentServiceId">Current Id of service</param>
        /// <param name="compatibilityMode">String for the Current mode</param>
        /// <returns>true if user would like to continue or not</returns>
        public bool ShowQuestionBox(string currentServiceId, string compatibilityMode)
        {
            // The return value depends only on the mode, not on the button pressed. DRIVE_SUP and
            // DEVICE_INCONSISTENT show a message and allow the upload, DRIVE_INCONSISTENT shows
            // one and refuses it, and any other mode shows nothing and allows it.
            bool result = true;
            string message = "";
            switch (compatibilityMode)
            {
                case _DRIVE_SUPR_CMPT_MODE:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DRIVE_SUPERIOR;
                    break;

                case _DRIVE_INCONST_CMPT_MODE:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DRIVE_INCONST;
                    result = false;
                    break;

                case _DEVICE_INCONST_CMPT_MODE:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DEVICE_INCONST;
                    break;

                default:
                    break;
            }
            // An empty message means no box is shown; the dialog's own result is not read.
            if (!message.Equals(""))
            {
                DisplayModalDialogBox("FirmwareIncompatibilityDialogBox",
                                       message);
            }

            return result;
        }

        /// <summary>
        /// Launch the disabling consistency , launch the upload then enable Consistency
        /// </summary>
        /// <param name="arguments">the arguments</param>
        /// <param name="envPm">the applicative environment parameters manager</param>
        /// <returns>object array</returns>
        private object[] LaunchUpload(object[] arguments, ParametersManagerBrick envPm)
        {
            object[] retArgs = null;
            ushort userType = 0;
            // The IOC connection state is reset before connecting and again at the end, even when
            // Connect fails.
            this.iocConnection.Reset();
            if (this.Connect())
            {
                try
                {
                    // Unlock Protection
                    var protUnlockRet = this.ProtectionUnlock(this.currentDevice);
                    // A null or empty unlock reply is handled like a refused unlock: a warning is
                    // raised, and the transfer, relock, CGTY read and model copy are all skipped.
                    if (protUnlockRet != null && protUnlockRet.Length > 0)
                    {
                        // Read before the transfer; it decides below whether protection is
                        // relocked.
                        var attributeUC =
                            (IAttribute)
                            envPm.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC");
                        var currentUC = attributeUC.AsString();
                        var unlockResult = (bool)protUnlockRet[0];
                        if (unlockResult)
                        {
                            retArgs = this.LaunchTransfer(arguments);
                        }
                        else
                        {
                            this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Warning,
                                                                    Properties.Resources.ERROR_CANNOT_UNLOCK);
                        }
                        // Relock Protection
                        if (
                            !currentUC.EndsWith(CONNECT_ACTION) &&
                            !currentUC.EndsWith(CREATE_ONLINE_ACTION)
                            )
                        {
                            // Service ConnectToDevice must reconnect with access = 1, i.e. password OFF in this stage.
                            this.ProtectionRelock(this.currentDevice);
                        }

                        // Read the device user type to determine
                        // before to close if the device can be reconnected for a compatibility aspect.
                        object[] retReadUserTypeArgs = this.currentDevice.ProtocolsManager.
                                                            ExecuteCommunicationService(
                                                                                        _ReadObjectCommunicationServiceId,
                                                                                        _CGTYParameterAddress,
                                                                                        _NbObject,
                                                                                        _TotalObjectsSize,
                                                                                        _DestinationAddress,
                                                                                        _PortId,
                                                                                        ACTION_ID);

                        // Disconnects right after the user type is read; the finally block below
                        // disconnects again on every path.
                        this.Disconnect();

                        // The user type stays 0 unless the reply has a byte[] second element,
                        // whose first two bytes ConvertToInt reads big-endian.
                        if (retReadUserTypeArgs != null && retReadUserTypeArgs.Length > 1)
                        {
                            if (retReadUserTypeArgs[1].GetType() == typeof(byte[]))
                            {
                                var outArgs = (byte[])retReadUserTypeArgs[1];
                                userType = (ushort)this.ConvertToInt(outArgs);
                            }
                        }

                        this.modelCopier.Reset();

                        // User type 10 copies configuration Conf1 into RAM using the Value and
                        // UserFactoryValue attribute pair. Any other value, including 0 from a
                        // failed read, works on RAM alone with the FactoryValue and
                        // UserFactoryValue pair. A missing configuration skips the copy.
                        if (userType == 10)
                        {
                            this.modelCopier.AddAttributeToCopy(_ATTRIBUTE_VALUE, _ATTRIBUTE_USERFSVALUE);
                            var source = this.deviceModel.GetConfiguration(_DEVICE_CONFIG[1]);
                            var dest = this.deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                            if ((source != null) && (dest != null))
                            {
                                this.modelCopier.CopyConfiguration(source, dest);
                            }
                        }
                        else
                        {
                            this.modelCopier.AddAttributeToCopy(_ATTRIBUTE_DEFAULT_VALUE, _ATTRIBUTE_USERFSVALUE);
                            var source = this.deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                            var dest = this.deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                            if ((source != null) && (dest != null))
                            {
                                this.modelCopier.CopyConfiguration(source, dest);
                            }
                        }
                    }
                    else
                    {
                        this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Warning,
                                                                Properties.Resources.ERROR_CANNOT_UNLOCK);
                    }
                }
                finally
                {
                    this.Disconnect();
                }
            }

            // retArgs stays null when Connect fails or the unlock is refused; otherwise it holds
            // the LaunchTransfer result.
            this.iocConnection.Reset();
            return retArgs;
        }

        /// <summary>
        /// The first byte is the high byte, so {0x00, 0x0A} gives 10 and {0x01, 0x02} gives 258. At
        /// least two bytes are needed, and later bytes are ignored.
        /// </summary>
        public int ConvertToInt(byte[] inTwoByte)
        {
            int highByte = inTwoByte[0];
            int lowByte = inTwoByte[1];
            highByte = highByte << 8;
            return highByte + lowByte;
        }

        ///<summary>
        /// Unlock Protection if needed to allow all the device uploaded state.
        /// Actually this service is a specific service implemented only by DriveV1
        /// ("Nano3ProtectionUnlock")
        /// However (future), other "Unlock Protection" services could be implemented (ex Nano3UploadUnlockProtect"), to not
        /// impact others devices, for any Setting data management.
        /// The retval return true if the mean service is not found. This way , the sequence launching the upload and the disable
        /// consistency can be launched without the unlock protection for any specific device.
        ///</summary>
        ///<param name="device">driveV1 device device</param>
        ///<return>retValue the unlocking service return value</return>
        private object[] ProtectionUnlock(IDeviceBrick device)
        {
            // Defaults to {true}, so a device without the unlock service counts as unlocked and
            // its sub-devices are still visited.
            object[] retValue = new object[1] { true };
            if (device.SynchronousServiceExists("Nano3ProtectionUnlock"))
            {
                retValue = (object[])device.ExecuteSynchronousDeviceService("Nano3ProtectionUnlock", null);
            }
            // Recurses into each sub-device while every unlock so far succeeded, so the first
            // failure is the result.
            foreach (var subDevice in device.SubDevices.Values)
            {
                if (retValue == null || retValue.Length == 0 || !(bool)retValue[0])
                {
                    break;
                }

                retValue = this.ProtectionUnlock(subDevice);
            }

            return retValue;
        }

        /// <summary>
        /// Relocks this device and then every sub-device depth-first, ignoring the results; unlike
        /// ProtectionUnlock it never stops early.
        /// </summary>
        private void ProtectionRelock(IDeviceBrick device)
        {
            if (device.SynchronousServiceExists("Nano3ProtectionRelock"))
            {
                device.ExecuteSynchronousDeviceService("Nano3ProtectionRelock", null);
            }

            foreach (var subDevice in device.SubDevices.Values)
            {
                this.ProtectionRelock(subDevice);
            }
        }

    #region Step by step upload

        /// <summary>
        /// Transfer the device configuration and refresh it
        /// </summary>
        /// <param name="arguments">the arguments</param>
        protected override bool TransfertDeviceConfiguration(object[] arguments)
        {
            bool result = false;

            // Read file list
            // A null list means the device could not list its files. Nothing is uploaded, and a
            // warning is raised.
            System.Collections.Generic.IList<FileId> fileList = GetListOfFiles(_DestinationAddress, ACTION_ID);
            if (fileList != null)
            {
                //Upload Fault .bin file to upload it
                fileList.Add(this.faultFile);

                // Upload files
                result = UploadFiles(fileList, _DestinationAddress);
                // On failure the borderless TransferInterruptionDangerScreen is shown with null
                // user data before false is returned.
                if (!result)
                {
                    DisplayModalDialogBox(_TransferInterruptionDangerScreenGuiId, null);
                }
            }
            else
            {

                kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Warning, Properties.Resources.ERROR_UPLOAD_NOT_STARTED);
            }

            return result;
        }

        /// <summary>
        /// Reads preUploadParamList with the action id held in actId; returns true only when the
        /// reply's first element is true, and false for a null reply.
        /// </summary>
        protected bool PreUpload()
        {
            bool result = false;
            object[] retArgs = this.ReadNonConsecutiveParameters(this.preUploadParamList, this.actId);
            if (retArgs != null)
            {
                result = (bool)retArgs[0];
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Read files on a device
        /// </summary>
        /// <param name="fileIds">File ids</param>
        /// <param name="deviceAddress">Address of device</param>
        /// <returns>true if all files were uploaded and stored in the model</returns>
        private bool UploadFiles(System.Collections.Generic.IList<FileId> fileIds, byte deviceAddress)
        {
            // Progress is reported as 0 of n before the loop and as k of n after each stored file.
            string progressMessage = this.resources.GetString("UploadingParameters");
            bool result = true;

            // A null open-system reply means nothing is uploaded and false is returned, with
            // consistency left untouched.
            System.Collections.Generic.IList<DeviceId> openSystem = this.OpenSystemForUpload(ACTION_ID);
            if (null != openSystem)
            {
                var pm = this.deviceToUpload.ParametersManager as Ps3ParametersManager.IPs3ParametersManagerPort;
                // Consistency stays disabled while the files are written one by one. It is
                // re-enabled and the system closed after the loop, even when the loop breaks
                // early or throws.
                pm.DisableConsistency();
                try
                {
                    // Runs once before the first file; its result does not stop the upload.
                    this.PreUpload();

                    uint fileCount = 1;             // File number
                    uint fileMaxNumber = (uint)fileIds.Count;
                    // An empty list sends no progress at all and, since the loop does not run,
                    // returns true.
                    if (fileMaxNumber > 0)
                    {
                        this.NotifyProgress(progressMessage, fileMaxNumber, 0);
                    }

                    foreach (FileId fileId in fileIds)
                    {
                        string fileIdStr = fileId.ToString();
                        // Each file must already exist in the model under version "V1". An unknown
                        // file, an empty upload reply or a rejected SetFileContent each end the
                        // loop with false, and that file gets no progress notification. For
                        // example, with 3 files and the second one failing, progress goes 0/3,
                        // then 1/3, and stops.
                        if(deviceModel.FileExists(fileIdStr, "V1"))
                        {
                            {
                                var fileBuffer = this.UploadFile(deviceAddress, fileId, ACTION_ID);
                                if (fileBuffer != null)
                                {
                                    bool setResult = deviceModel.SetFileContent(fileIdStr, "V1", fileBuffer);
                                    if (!setResult)
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    result = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                        this.NotifyProgress(progressMessage, fileMaxNumber, fileCount);

                        fileCount++;
                    }
                }
                finally
                {
                    pm.EnableConsistency();

                    this.CloseSystem(ACTION_ID);
                }
            }
            else
            {
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Each of these helpers re-reads its attribute when called, so a value changed between
        /// calls is seen.
        /// </summary>
        private bool DowngradedCom()
        {
            var dtcom =
                (IAttribute)this.systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDCOMPATH);
            return dtcom.AsBoolean();
        }

        private string DowngradedMode()
        {

            var dtmode =
                 (IAttribute)this.systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDMODEPATH);
            return dtmode.AsString();

        }

        private string CompatibilityMode()
        {
            IAttribute mode =
                (IAttribute)this.systemDevice.ExtraDataParametersManager.GetElement(COMPATIBILITYMODEPATH);

            return mode.AsString();

        }

        /// <summary>
        /// Display a modal dialog box.
        /// </summary>
        /// <param name="panelId">The dialog box Id.</param>
        /// <param name="userData">User dialog box data.</param>
        /// <returns>The user choice returned by the dialog box, 0 if no functions manager is available.</returns>
        public int DisplayModalDialogBox(string panelId, params object[] userData)
        {
            // Returns 0 when no FunctionsManagerBrick exists; otherwise the first one found shows
            // the panel.
            int result = 0;

            var functionsManagerBricks = this.kernel.ElementsProvider.GetElements<FunctionsManagerBrick>();

            if (functionsManagerBricks.Count > 0)
            {
                var functionsManagerBrick = functionsManagerBricks[0];
                object[] modalResults = null;


                // The transfer interruption screen is shown without a border, and every other
                // panel uses the normal complex dialog box.
                if (panelId == _TransferInterruptionDangerScreenGuiId)
                {
                    modalResults = functionsManagerBrick.DisplayComplexDialogBoxNoBorder(panelId, userData);
                }
                else
                {
                    modalResults = functionsManagerBrick.DisplayComplexDialogBox(panelId, userData);
                }

                // The user choice is the first element of the modal results, cast to int.
                result = (int)modalResults[0];
            }

            return result;
        }
        /// <summary>
        /// Upload Continue or not
        /// </summary>
        public const int _UserChoiceIndex = 0;

        /// <summary>
        /// Panel id that TransfertDeviceConfiguration shows when uploading fails and that
        /// DisplayModalDialogBox sends to the borderless display.
        /// </summary>
        private const string _TransferInterruptionDangerScreenGuiId = "TransferInterruptionDangerScreen";
    }
}
