/*
 * Uploads a drive's parameter files into the device model as a transfer service, and keeps the
 * status bar updated, checks firmware compatibility and unlocks protection around the transfer.
 * DoExecute reads the downgraded-communication and compatibility-mode attributes, may show a
 * dialog or reset factory settings, and then calls LaunchUpload. LaunchUpload connects, unlocks
 * the device tree, runs the inherited transfer, relocks, reads the CGTY word and copies
 * configuration values into the user factory attribute. TransfertDeviceConfiguration, a base-class
 * override, gets the file list, adds a fixed fault file and passes them to UploadFiles, which
 * fetches each file and stores it in the model under "V1" with consistency disabled. The
 * status-bar attributes are cached in fields and must be looked up, as DoExecute does, before they
 * are written.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using Nano3DriveV1DeviceServices.Common;
using Nano3DriveV1DeviceServices.Properties;
using ParametersManager.Architecture;
using ParametersManager.Tools;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using System;
using System.Collections.Generic;
using System.Text;

namespace Nano3DriveV1DeviceServices.Upload
{
    [DefaultServiceAttribute(true)]
    public class UploadDriveV1 : TransferService
    {
        private const string _FunctionNameDisplayComplexDialogBox = "DisplayComplexDialogBox";
        private const string _ErrorMsgCanNotGetAFunctionsManagerBrick = "{0}-{1} : can not get a functions manager brick";
        /// <summary>
        /// Address of the identification object that GetDeviceFirmwareVersion reads through
        /// GetUShortValues; the version word is taken at VSPE_INDEX, the third 16-bit word of the
        /// reply.
        /// </summary>
        private const byte DRIVE_SERIAL_NUMBER_ADDRESS = 0x80;
        private const int VSPE_INDEX = 2;
        private const string GET_OBJECT = "ReadIdentificationObject";
        private const byte SYSTEM_DEVICE_ADD = 0x01;
        private const byte PORT_ID = 0x00;
        private const string READ_OBJECT_ACTION_ID = "ReadObjectAction";


        /// <summary>
        /// These values are compared with the DowngradedMode and CompatibilityMode attribute
        /// strings; _DRIVE_SUP_MODE and _DRIVE_SUPR_CMPT_MODE hold the same text, so either one
        /// matches the same case in ShowQuestionBox.
        /// </summary>
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";

        /// <summary>
        /// Attribute paths in the system device's extra-data parameter model; DowngradedCom,
        /// DowngradedMode and CompatibilityMode look them up again on every call.
        /// </summary>
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
        private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";
        /// <summary>
        /// Receives the local long time string each time DoExecute runs to its end.
        /// </summary>
        private const string SETTINGSPANELSTATUS_LABEL = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SettingPanelStatus";

        /// <summary>
        /// Status-bar attributes cached by BeforeExecute, EndExecute and DoExecute; they stay null
        /// until one of these looks them up, and the warning label is fetched only in DoExecute.
        /// </summary>
        private StringAttribute warningLabelAttribute = null;
        private StringAttribute currentOperationLabelAttribute = null;
        private Int16Attribute progressBarValueAttribute = null;
        private IAttribute settingsPanelStatusLabelAttribute = null;

        private const string _ReadObjectCommunicationServiceId = "IocReadObject";

        private readonly string serviceId = string.Empty;
        /// <summary>
        /// Action id passed to ReadNonConsecutiveParameters by PreUpload.
        /// </summary>
        protected string actId;

        // Contains information about element copy. 
        private readonly ParametersManagerElementCopier modelCopier = new ParametersManagerElementCopier();


        public const byte _DestinationAddress = 1;
        private const byte _NbObject = 1;
        public const byte _PortId = 0;
        private const byte _TotalObjectsSize = 2;
        /// <summary>
        /// Four-byte identifier that the constructor decodes into faultFile;
        /// TransfertDeviceConfiguration adds that file to every list it uploads.
        /// </summary>
        private readonly byte[] faultFileBuffer = new byte[] { 0, 0, 0, 2 };
        private readonly FileId faultFile = new FileId();


        /// <summary>
        /// Object address of the CGTY word read after the transfer; LaunchUpload uses Conf1 as the
        /// copy source when the value is 10, and RAM for any other value or for a failed read,
        /// which leaves cgty at 0.
        /// </summary>
        private const uint _CGTYParameterAddress = 8003;
        // Firmware version attributes and identification object
        private const string firmwarePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Firmware Version";
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";

        private const string UPLOAD_DEVICE_SERVICE_ID = "UploadDevice";

        private const string ACTION_ID = "UploadDriveV1";
        private ParametersManagerBrick pmBrick = null;
        private readonly IDeviceBrick currentDevice;
        private readonly DeviceBrick systemDevice;

        /// <summary>
        /// Parameters that PreUpload reads before any file is transferred; the constructor fills
        /// the list with two inherited parameters.
        /// </summary>
        public IList<IParameter> preUploadParamList = new List<IParameter>();
        private const string _ATTRIBUTE_USERFSVALUE = "UserFactoryValue";
        private const string _ATTRIBUTE_VALUE = "Value";
        private const string _ATTRIBUTE_DEFAULT_VALUE = "FactoryValue";

        private const string CONNECT_ACTION = "ConnectToDevice";
        private const string CREATE_ONLINE_ACTION = "CreateProjectOnlineAction";

        /// <summary>
        /// Element path of the parameter manager that the constructor loads into pmBrick; DoExecute
        /// resets it to factory settings only when it is a Ps3 brick and the mode is
        /// DEVICE_INCONSISTENT.
        /// </summary>
        private const string BRICK_PATH = "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel";
        private const string MODEL_ID = "DeviceParameters";
        private const string CONFIGURATION_ID = "RAM";
        private const string PARAMETER_ID = "CGTY";
        private const string VALUE_ID = "Value";
        public const int _UserChoiceIndex = 0;
        private const string _TransferInterruptionDangerScreenGuiId = "TransferInterruptionDangerScreen";

        /// <summary>
        /// Configuration names indexed by LaunchUpload: index 1 is Conf1 and index 2 is RAM.
        /// </summary>
        private static readonly string[] _DEVICE_CONFIG = new string[] { "Conf0", "Conf1", "RAM" };

        /// <summary>
        /// Resolves the root device once and loads pmBrick from it, so the device tree and the
        /// parameter brick must exist before the service is built; faultFile is decoded here from
        /// its fixed buffer.
        /// </summary>
        public UploadDriveV1(IDeviceBrick serviceOwner)
            : base(UPLOAD_DEVICE_SERVICE_ID, serviceOwner)
        {
            serviceId = UPLOAD_DEVICE_SERVICE_ID;
            this.currentDevice = serviceOwner;
            faultFile.FromBuffer(faultFileBuffer, 0);

            systemDevice = (DeviceBrick)GetRootDevice((DeviceBrick)currentDevice);
            pmBrick = systemDevice.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);
            preUploadParamList.Add(rsmiParam);
            preUploadParamList.Add(tunParam);
        }

        /// <summary>
        /// Climbs the ParentDevice links until a device has no parent or is its own parent; the
        /// second test ends the loop on a self-referencing root, and a device with no parent is
        /// returned unchanged.
        /// </summary>
        protected IDeviceBrick GetRootDevice(DeviceBrick deviceBrick)
        {
            IDeviceBrick tmp = deviceBrick;
            while (tmp.ParentDevice != null && tmp.ParentDevice != tmp)
            {
                tmp = tmp.ParentDevice;
            }
            return tmp;
        }

        /// <summary>
        /// Shows the uploading text in the status bar before the base class runs; the attribute is
        /// looked up again instead of relying on the cached field.
        /// </summary>
        public override bool BeforeExecute()
        {
            currentOperationLabelAttribute = (StringAttribute)systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.ChangeFromString(this, Resources.UploadingParameters);
            return base.BeforeExecute();
        }

        /// <summary>
        /// Clears the current-operation label whatever the outcome, then lets the base class
        /// finish.
        /// </summary>
        public override void EndExecute()
        {
            currentOperationLabelAttribute = (StringAttribute)systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
            base.EndExecute();
        }

        /// <summary>
        /// Returns {false, null} when downgraded mode is DOWNLOAD_ONLY or when ShowQuestionBox
        /// returns false; otherwise it returns whatever LaunchUpload returns, which is null if
        /// connecting fails or the unlock yields nothing.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = new object[] { false, null };

            currentOperationLabelAttribute = (StringAttribute)systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            warningLabelAttribute = (StringAttribute)systemDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH);
            currentOperationLabelAttribute.ChangeFromString(this, Resources.UploadParameters);
            warningLabelAttribute.ChangeFromString(this, Resources.Upload_Warning);
            progressBarValueAttribute = (Int16Attribute)systemDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);

            // Path to the system device's extra-data parameter model for the current kernel
            // domain; LaunchUpload reads the CurrentUC state from it.
            string drivePmPath = "" + kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
            ParametersManagerBrick envPm = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(drivePmPath);
            // With downgraded communication in DOWNLOAD_ONLY mode, upload is refused: an error is
            // raised and result stays {false, null}.
            if (DowngradedCom() == true && DowngradedMode() == _DOWNLOAD_ONLY_MODE)
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.KERNEL_ERROR, Resources.ERROR_UPLOAD_ABORTED_FIRMWARE_VERSION);
            }
            else
            {
                // The mode is captured once here for the Ps3 reset test, while the two checks
                // below read the attribute again.
                string mode = CompatibilityMode();
                if (DowngradedCom() == true && CompatibilityMode() != _NUTRAL_CMPT_MODE)
                {
                    // A false answer returns early after clearing the status bar, so this path
                    // skips the settings-panel timestamp.
                    if (!ShowQuestionBox(serviceId, CompatibilityMode()))
                    {
                        result[0] = false;
                        currentOperationLabelAttribute.ChangeFromString(this, String.Empty);
                        progressBarValueAttribute.ChangeFromString(this, "0");
                        warningLabelAttribute.ChangeFromString(this, String.Empty);
                        return result;
                    }
                }

                // For DEVICE_INCONSISTENT, factory settings are restored before uploading, but
                // only if consistency could be disabled; the finally re-enables consistency even
                // if the reset throws. This runs whether or not communication is downgraded.
                if (mode == _DEVICE_INCONST_CMPT_MODE && pmBrick is Ps3ParametersManager.Ps3ParametersManagerBrick)
                {
                    Ps3ParametersManager.Ps3ParametersManagerBrick psBrick = pmBrick as Ps3ParametersManager.Ps3ParametersManagerBrick;
                    if (psBrick.DisableConsistency() == true)
                    {
                        try
                        {
                            psBrick.ResetToFactorySettings();
                        }
                        finally
                        {
                            psBrick.EnableConsistency();
                        }
                    }
                }

                result = LaunchUpload(arguments, envPm);
            }

            // Reached both after an upload attempt and after the download-only error, so the
            // status bar is cleared in both cases.
            currentOperationLabelAttribute.ChangeFromString(this, String.Empty);
            progressBarValueAttribute.ChangeFromString(this, "0");
            warningLabelAttribute.ChangeFromString(this, String.Empty);
            //current time to setting panel parameter
            settingsPanelStatusLabelAttribute = (StringAttribute)systemDeviceBrick.ExtraDataParametersManager.GetElement(SETTINGSPANELSTATUS_LABEL);
            if (settingsPanelStatusLabelAttribute != null)
            {
                DateTime currentTime = DateTime.Now;
                settingsPanelStatusLabelAttribute.ChangeFromString(this, currentTime.ToLongTimeString());
            }

            return result;
        }


        /// <summary>
        /// Reads the identification object at DRIVE_SERIAL_NUMBER_ADDRESS and formats its third
        /// word, so the reply must hold at least VSPE_INDEX + 1 words.
        /// </summary>
        private string GetDeviceFirmwareVersion()
        {
            // Get the firmware version
            ushort[] values = GetUShortValues(DRIVE_SERIAL_NUMBER_ADDRESS);
            string firmWareDevice = FormatVersionToString(values[VSPE_INDEX]);
            return firmWareDevice;
        }
        /// <summary>
        /// Returns the firmware version text stored in the DTM's own parameter model, without
        /// talking to the device.
        /// </summary>
        private string GetDTMFirmwareVersion()
        {
            // Get the firmware version
            IAttribute attribute = (IAttribute)systemDevice.ParametersManager.GetElement(firmwarePath);
            return attribute.AsString();
        }
        /// <summary>
        /// Opens its own connection through protocolsManager, reads _NbObject object from the
        /// system device at the given address, and returns the reply bytes as 16-bit words.
        /// </summary>
        private ushort[] GetUShortValues(byte address)
        {
            ushort[] values = null;
            object[] connectResult = protocolsManager.Connect();

            // If the connection fails, null is returned. After a successful connect, a failed read
            // or an undecodable reply gives a single zero word instead. Disconnect runs whatever
            // the shape of the read reply.
            if (connectResult != null && connectResult.Length > 0 && ((bool)connectResult[0]))
            {
                object[] readIdentificationObjectResult = protocolsManager.ExecuteCommunicationService(GET_OBJECT, SYSTEM_DEVICE_ADD, PORT_ID, READ_OBJECT_ACTION_ID, address, _NbObject);
                // The reply must have exactly two entries, a true status and an object array; any
                // other reply disconnects without decoding any values.
                if (readIdentificationObjectResult != null && readIdentificationObjectResult.Length == 2 && ((bool)readIdentificationObjectResult[0])
                    && readIdentificationObjectResult[1].GetType() == typeof(object[]))
                {
                    try
                    {
                        // The reply's second element is itself an object array whose entry 1 holds
                        // the raw bytes; any cast or index failure here goes to the catch.
                        var objDescParams = (object[])readIdentificationObjectResult[1];
                        values = ByteToShort((byte[])objDescParams[1]);
                    }
                    catch (Exception)
                    {
                        values = new ushort[1];
                    }
                    finally
                    {

                        protocolsManager.Disconnect();
                    }
                }
                else
                {
                    protocolsManager.Disconnect();
                }
                if (values == null)
                {
                    values = new ushort[1];
                }
            }
            return values;
        }


        /// <summary>
        /// Uses only the high byte: its upper nibble is the major version and its lower nibble the
        /// minor version, both printed as hex digits and followed by a fixed suffix. Example:
        /// 0x1A05 has high byte 0x1A, so the result is V1.AIEXX, and the low byte 0x05 has no
        /// effect.
        /// </summary>
        public string FormatVersionToString(ushort productVersionCoupled)
        {
            string version;

            byte productVersion = GetMostSignificantByte(productVersionCoupled);
            byte fwcfgVersion = GetLeastSignificantByte(productVersionCoupled);

            // take the most significant four bits from vspe 
            byte majorVersion = (byte)((productVersion >> 4) & 0x0F);
            byte minorVersion = (byte)(productVersion & 0x0F);

            version = "V" + majorVersion.ToString("X") + "." + minorVersion.ToString("X") + "IEXX";

            return version;
        }


        /// <summary>
        /// Example: 0x1A05 gives 0x05.
        /// </summary>
        public byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & 0xFF);
        }

        /// <summary>
        /// Example: 0x1A05 gives 0x1A, because the shift leaves only the high byte.
        /// </summary>
        public byte GetMostSignificantByte(ushort code)
        {
            return (byte)(code >> 8);
        }


        /// <summary>
        /// Pairs consecutive bytes into words through GetWord, passing the first byte of each pair
        /// as its first argument; 4 bytes give 2 words. Returns null for an empty or odd-length
        /// array.
        /// </summary>
        public ushort[] ByteToShort(byte[] bytesArray)
        {
            ushort[] shortArray = null;

            if (bytesArray.Length > 0 && (bytesArray.Length % 2) == 0)
            {
                int arrayLength = bytesArray.Length / 2;
                shortArray = new ushort[arrayLength];
                for (int cptArr = 0; cptArr < arrayLength; cptArr++)
                {
                    shortArray[cptArr] = GetWord(bytesArray[cptArr * 2], bytesArray[cptArr * 2 + 1]);
                }
            }
            return shortArray;
        }


        /// <summary>
        /// Shows the firmware-incompatibility dialog for DRIVE_SUP, DRIVE_INCONSISTENT and
        /// DEVICE_INCONSISTENT. The return value comes from the mode and not from the dialog: only
        /// DRIVE_INCONSISTENT returns false, which stops the upload. Any other mode, such as
        /// DRIVE_LESS, shows nothing and returns true.
        /// </summary>
        public bool ShowQuestionBox(string currentServiceId, string compatibilityMode)
        {
            bool choice = true;
            string msgCode = "";
            switch (compatibilityMode)
            {
                case _DRIVE_SUP_MODE:
                    msgCode = Resources.FWC_STMT_UPLOAD_DRIVE_SUPERIOR;
                    break;
                case _DRIVE_INCONST_CMPT_MODE:
                    msgCode = Resources.FWC_STMT_UPLOAD_DRIVE_INCONST;
                    choice = false;
                    break;
                case _DEVICE_INCONST_CMPT_MODE:
                    msgCode = Resources.FWC_STMT_UPLOAD_DEVICE_INCONST;
                    break;
            }
            if (!msgCode.Equals(""))
            {
                DisplayModalDialogBox("FirmwareIncompatibilityDialogBox", msgCode);
            }
            return choice;
        }

        /// <summary>
        /// Returns the inherited LaunchTransfer result, or null when connecting fails, when the
        /// unlock result is null or empty, or when the unlock reports failure.
        /// </summary>
        private object[] LaunchUpload(object[] arguments, ParametersManagerBrick envPm)
        {
            object[] result = null;
            ushort cgty = 0;
            // The IOC connection is reset before connecting and again at the end, so each upload
            // starts and finishes with a fresh link state.
            iocConnection.Reset();

            if (Connect() == true)
            {
                try
                {
                    // Unlock is attempted on the whole device subtree under currentDevice before
                    // any transfer.
                    object[] unlockResult = ProtectionUnlock(currentDevice);
                    if (unlockResult != null && unlockResult.Length != 0)
                    {
                        // CurrentUC names the action that started the session, and that name
                        // decides below whether protection is put back.
                        IAttribute currentUC = (IAttribute)envPm.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC");
                        string connectState = currentUC.AsString();
                        bool ProtectionUnlockStatus = (bool)(unlockResult[0]);
                        if (ProtectionUnlockStatus) // If unlock operation succeeded
                        {
                            // Launch the transfert
                            result = LaunchTransfer(arguments);
                        }
                        else
                        {
                            kernel.ServicesManager.NotifyError(ErrorLevel.KERNEL_811_SUCCESS_LOW_POWER, Resources.ERROR_CANNOT_UNLOCK);
                        }

                        // Relock is skipped when the session came from connecting or from creating
                        // an online project, which leaves the device unlocked for that session; in
                        // all other sessions it runs after both a successful and a failed unlock.
                        if (!connectState.EndsWith(CONNECT_ACTION) && !connectState.EndsWith(CREATE_ONLINE_ACTION))
                        {
                            ProtectionRelock(currentDevice);
                        }
                        // Reads the two-byte CGTY word at address 8003 before the connection is
                        // closed; a reply without a byte array leaves cgty at 0.
                        object[] userTypeReadResult = currentDevice.ProtocolsManager.ExecuteCommunicationService(_ReadObjectCommunicationServiceId,
                                                                                                      _CGTYParameterAddress,
                                                                                                      _NbObject,
                                                                                                      _TotalObjectsSize,
                                                                                                      _DestinationAddress,
                                                                                                      _PortId,
                                                                                                      ACTION_ID);
                        // Disconnect is called again in the finally below, so it runs twice on
                        // this path.
                        Disconnect();
                        if (userTypeReadResult != null && userTypeReadResult.Length > 1 && userTypeReadResult[1].GetType() == typeof(byte[]))
                        {
                            byte[] returnConfigValue = (byte[])userTypeReadResult[1];
                            // Big-endian decode: the bytes {0x00, 0x0A} give 10.
                            cgty = (ushort)ConvertToInt(returnConfigValue);
                        }

                        // Copy Factory settings in the User Factory setting(not changed even in case of download only)
                        // The copier keeps its attribute mapping between runs, so it is cleared
                        // before one mapping is added.
                        modelCopier.Reset();

                        IConfiguration newConfig = null;
                        IConfiguration oldConfig = null;
                        // With CGTY 10, the Value attribute is mapped to UserFactoryValue and
                        // Conf1 and RAM are passed to the copier; otherwise FactoryValue is mapped
                        // and RAM is passed as both configurations.
                        if (cgty == 10)
                        {
                            modelCopier.AddAttributeToCopy(_ATTRIBUTE_VALUE, _ATTRIBUTE_USERFSVALUE);
                            // Copy Conf1 in UF
                            // get the model with the new config
                            newConfig = deviceModel.GetConfiguration(_DEVICE_CONFIG[1]);

                            // get the model with the old config
                            oldConfig = deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                        }
                        else
                        {
                            modelCopier.AddAttributeToCopy(_ATTRIBUTE_DEFAULT_VALUE, _ATTRIBUTE_USERFSVALUE);
                            // Copy ROM in UF
                            // get the model with the new config
                            newConfig = deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);

                            // get the model with the old config
                            oldConfig = deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                        }
                        // If a configuration is missing, the copy is skipped without any error;
                        // the copy runs even when the unlock or the transfer failed.
                        if (newConfig != null && oldConfig != null)
                        {
                            modelCopier.CopyConfiguration(newConfig, oldConfig);
                        }
                    }
                    else
                    {
                        kernel.ServicesManager.NotifyError(ErrorLevel.KERNEL_811_SUCCESS_LOW_POWER, Resources.ERROR_CANNOT_UNLOCK);
                    }

                }
                finally
                {
                    // Always disconnects, even when the transfer or the copy throws.
                    Disconnect();
                }
            }

            iocConnection.Reset();
            return result;
        }

        /// <summary>
        /// Treats the first byte as high and the second as low: {0x01, 0x2C} gives 0x012C, which is
        /// 300. It needs at least two bytes and ignores any extra bytes.
        /// </summary>
        public int ConvertToInt(byte[] inTwoByte)
        {
            int result = inTwoByte[0];
            int leastSigbyte = inTwoByte[1];
            result <<= 8;
            result += leastSigbyte;
            return result;
        }

        /// <summary>
        /// Unlocks depth-first: first the device's own service if it has one, then each child in
        /// turn while the latest result still reports success. A device without the service counts
        /// as unlocked ({true}). The returned array is the last one produced, so one failing child
        /// stops its remaining siblings and the failure is passed up to the caller.
        /// </summary>
        private object[] ProtectionUnlock(IDeviceBrick device)
        {
            object[] result = { true };

            const string protectionServiceId = "Nano3ProtectionUnlock";
            if (device.SynchronousServiceExists(protectionServiceId))
            {
                result = (object[])device.ExecuteSynchronousDeviceService(protectionServiceId, null);
            }

            // propagare the operation to the childrens while every unlock so far succeeded
            foreach (IDeviceBrick childDevice in device.SubDevices.Values)
            {
                // A null, empty or false result also stops the walk, before any further sibling is
                // visited.
                if (result == null || result.Length == 0 || !(bool)result[0])
                {
                    break;
                }

                result = ProtectionUnlock(childDevice);
            }

            return result;
        }

        /// <summary>
        /// Relocks every device in the tree whatever each call returns, using the same recursion as
        /// ProtectionUnlock but without stopping early.
        /// </summary>
        private void ProtectionRelock(IDeviceBrick device)
        {
            const string protectionServiceId = "Nano3ProtectionRelock";
            if (device.SynchronousServiceExists(protectionServiceId))
            {
                device.ExecuteSynchronousDeviceService(protectionServiceId, null);
            }

            // propagare the operation to the childrens
            foreach (IDeviceBrick childDevice in device.SubDevices.Values)
            {
                ProtectionRelock(childDevice);
            }
        }

        /// <summary>
        /// Returns false and raises an error when no file list can be read; if UploadFiles fails,
        /// the transfer-interruption danger screen is shown.
        /// </summary>
        protected override bool TransfertDeviceConfiguration(object[] arguments)
        {
            bool upRes = false;
            IList<FileId> fileIds = GetListOfFiles(_DestinationAddress, ACTION_ID);

            if (fileIds != null)
            {
                // faultFile is added to the retrieved list, so it is uploaded with the other files
                // and counted in the progress steps.
                fileIds.Add(faultFile);
                upRes = UploadFiles(fileIds, _DestinationAddress);
                if (!upRes)
                    DisplayModalDialogBox(_TransferInterruptionDangerScreenGuiId, null);

            }
            else
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.KERNEL_811_SUCCESS_LOW_POWER, Resources.ERROR_UPLOAD_NOT_STARTED);
            }

            return upRes;
        }

        /// <summary>
        /// Reads the pre-upload parameters in one request and returns the success flag at index 0,
        /// or false when the read returns null.
        /// </summary>
        protected bool PreUpload()
        {
            var res = false;
            var workingParameters = ReadNonConsecutiveParameters(preUploadParamList, actId);
            if (workingParameters != null)
            {
                res = (bool)workingParameters[0];
            }
            return res;
        }

        /// <summary>
        /// Stops at the first file that is not in the model under version V1, cannot be read, or
        /// cannot be saved, and returns false; files already saved stay saved. Returns false
        /// without reading anything when OpenSystemForUpload gives null.
        /// </summary>
        private bool UploadFiles(IList<FileId> fileIds, byte deviceAddress)
        {
            var notifyInfo = resources.GetString("UploadingParameters");

            bool success = true;

            var devIds = OpenSystemForUpload(ACTION_ID);
            if (devIds != null)
            {
                var parMgr = deviceToUpload.ParametersManager as Ps3ParametersManager.IPs3ParametersManagerPort;

                // Consistency stays disabled while raw file contents are written into the model;
                // the finally restores it and closes the system even if a read throws.
                parMgr.DisableConsistency();

                try
                {
                    // Runs before the first file, and success does not depend on its result.
                    PreUpload();

                    // Progress is reported as step out of file count: for 3 files it goes 0/3 at
                    // the start, then 1/3, 2/3 and 3/3 as each file is saved; a failing file does
                    // not move it forward.
                    uint step = 1;
                    uint nbSteps = (uint)fileIds.Count;
                    if (nbSteps > 0)
                    {
                        NotifyProgress(notifyInfo, nbSteps, 0);
                    }

                    foreach (FileId fileId in fileIds)
                    {
                        // The FileId's string form is the key for both the existence check and the
                        // save.
                        string fileIdName = fileId.ToString();
                        if (deviceModel.FileExists(fileIdName, "V1"))
                        {
                            byte[] fileContent = UploadFile(deviceAddress, fileId, ACTION_ID);

                            if (fileContent != null)
                            {
                                bool saved = deviceModel.SetFileContent(fileIdName, "V1", fileContent);

                                if (!saved)
                                {
                                    success = false;
                                    break;
                                }
                            }
                            else
                            {
                                success = false;
                                break;
                            }
                        }
                        else
                        {
                            success = false;
                            break;
                        }

                        NotifyProgress(notifyInfo, nbSteps, step);
                        step++;
                    }
                }
                finally
                {
                    parMgr.EnableConsistency();

                    CloseSystem(ACTION_ID);
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Each of these three readers looks the attribute up again, so repeated calls see the
        /// current value.
        /// </summary>
        private bool DowngradedCom()
        {
            //Function to get attribute value from parameter Manager
            IAttribute attribute = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDCOMPATH);

            return attribute.AsBoolean();
        }

        private string DowngradedMode()
        {
            //Function to get attribute value from parameter Manager
            IAttribute attribute = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDMODEPATH);

            return attribute.AsString();
        }

        private string CompatibilityMode()
        {
            //Function to get attribute value from parameter Manager
            IAttribute attribute = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(COMPATIBILITYMODEPATH);

            return attribute.AsString();
        }

        /// <summary>
        /// Uses the first functions manager brick found; the danger screen is shown without a
        /// border and every other panel with the normal dialog. Returns the int at index 0 of the
        /// dialog result, or 0 when there is no functions manager brick.
        /// </summary>
        public int DisplayModalDialogBox(string panelId, params object[] userData)
        {
            int choice = 0;

            IList<FunctionsManagerBrick> functionsManagerBrickList = kernel.ElementsProvider.GetElements<FunctionsManagerBrick>();
            if (functionsManagerBrickList.Count > 0)
            {
                FunctionsManagerBrick fmBrick = functionsManagerBrickList[0];
                object[] result = null;
                if (panelId == _TransferInterruptionDangerScreenGuiId)
                {
                    result = fmBrick.DisplayComplexDialogBoxNoBorder(panelId, userData);
                }
                else
                {
                    result = fmBrick.DisplayComplexDialogBox(panelId, userData);
                }
                choice = (int)result[0];
            }
            return choice;
        }
    }
}
