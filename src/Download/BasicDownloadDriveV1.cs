using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

// Generic Device Framework
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

// Generic Device Manager
using DD.SysDev.Architecture;
using DD.ProtMgr.Architecture;
using DD.DEV;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.ParameterData;
using DD.FM.Architecture;
using ParametersManager.Xml;
using System.Xml;
using System.Xml.Serialization;
using Nano3DriveV1DeviceServices.Common;
using Nano3DriveV1DeviceServices.Upload;
using System.Collections;


namespace Nano3DriveV1DeviceServices.Download
{
    /// <summary>
    /// Registered as the default download service; the transfer itself is driven by the
    /// BasicTransferService base class through TransfertDeviceConfiguration.
    /// </summary>
    [DefaultService(true)]
    /// <summary>
    /// Transfert Window Owner 
    /// </summary>
    public class BasicDownloadDriveV1 : BasicTransferService
    {
        /// <summary>
        /// The display complex dialog box method name
        /// </summary>
        private const string _FunctionNameDisplayComplexDialogBox = "DisplayComplexDialogBox";
        /// <summary>
        /// Execution error message - Unable to retrieve the Function Manager
        /// </summary>
        private const string _ErrorMsgCanNotGetAFunctionsManagerBrick = "{0}-{1} : can not get a functions manager brick";

        private const byte DRIVE_SERIAL_NUMBER_ADDRESS = 128;
        private const int VSPE_INDEX = 2;
        private const string GET_OBJECT = "ReadIdentificationObject";
        private const byte SYSTEM_DEVICE_ADD = 1;
        private const byte PORT_ID = 0;
        private const string READ_OBJECT_ACTION_ID = "ReadObjectAction";

        // public system mode Compatibility
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";

        // public Download compatibility Mode
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";

        // Path
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
        private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";

        private readonly string serviceId = string.Empty;

        private const string DOWNLOAD_DEVICE_SERVICE_ID = "DownloadBasicDevice";
        private const string ACTION_ID = "DownloadDriveV1";

        private readonly IDeviceBrick currentDevice;
        private readonly DD.SysDev.Architecture.DeviceBrick systemDevice;

        private readonly NanoProtectiOfflineManager nanoProtectiOfflineManager;
        private readonly CheckForTransfertCompability checkForTransfertCompatibility;

        /// <summary>
        /// Index to retrieve user choice on Combo Box
        /// </summary>
        public const int _UserChoiceIndex = 0;
        /// <summary>
        /// TransferInterruptionDangerScreen Gui Id
        /// </summary>
        private const string _TransferInterruptionDangerScreenGuiId = "TransferInterruptionDangerScreen";

        // PARAMATERS PATH FOR DTM STATUS
        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";
        private StringAttribute warningLabelAttribute = null;
        private StringAttribute currentOperationLabelAttribute = null;
        private Int16Attribute progressBarValueAttribute = null;
        private const string firmwarePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Firmware Version";

        private const byte NumberOfObjects = 1;
        private const byte PortId = 0;
        private IParameter CMI_Param;
        private uint CMIaddress;

        /// <summary>
        /// Download Basic Upload Drive V1 Constructor
        /// </summary>
        /// <param name="serviceOwner">DeviceBrick owner of service</param>
        public BasicDownloadDriveV1(IDeviceBrick serviceOwner)
            : base(DOWNLOAD_DEVICE_SERVICE_ID, serviceOwner)
        {
            serviceId = DOWNLOAD_DEVICE_SERVICE_ID;
            currentDevice = serviceOwner;
            nanoProtectiOfflineManager = new NanoProtectiOfflineManager((DeviceBrick)currentDevice);
            checkForTransfertCompatibility = new CheckForTransfertCompability((DeviceBrick)currentDevice, SYSTEM_DEVICE_ADD, DOWNLOAD_DEVICE_SERVICE_ID);
            // The root is looked up once; status bar attributes and communication-mode flags are
            // all read from it.
            systemDevice = (DeviceBrick)GetRootDevice((DeviceBrick)currentDevice);
        }

        /// <summary>
        /// Method of retrieve root device
        /// </summary>
        /// <param name="deviceBrick">root device</param>
        /// <returns>system device</returns>
        protected IDeviceBrick GetRootDevice(DeviceBrick deviceBrick)
        {
            IDeviceBrick device = deviceBrick;
            // The second test stops on a device that is its own parent, which would otherwise loop
            // forever.
            while (device.ParentDevice != null && device.ParentDevice != device)
            {
                device = device.ParentDevice;
            }
            return device;
        }

        /// <summary>
        /// Before executing, we display the current operation in the DTM status bar
        /// </summary>
        /// <returns>TRUE if everything is correct</returns>
        public override bool BeforeExecute()
        {
            // The cast with as yields null if the status bar attribute is missing, and the next
            // call would then throw; the attribute must exist in the system's extra data.
            currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
            currentOperationLabelAttribute.ChangeFromString(this, Properties.Resources.DownloadingParameters);

            return base.BeforeExecute();
        }

        /// <summary>
        /// Post download operations : resets the DTM status bar
        /// </summary>
        public override void EndExecute()
        {
            // reset DTM status bar
            currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
            currentOperationLabelAttribute.ChangeFromString(this, string.Empty);

            base.EndExecute();
        }

        /// <summary>
        /// Execution of the service,
        /// Download all panels, all calibrations and launch the download of parameters
        /// </summary>
        /// <param name="arguments">
        /// 0 : Xml Data file
        /// 1 : Program file
        /// </param>
        /// <returns>result of operation</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // The CMI address is refreshed on each run; if CMI is not found, the address from the
            // previous run, or zero, is used by SaveToEEPROM.
            CMI_Param = currentDevice.ParametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#CMI") as IParameter;
            if (CMI_Param != null)
            {
                CMIaddress = System.BitConverter.ToUInt16(CMI_Param.GetAttribute("mbAddress").AsBytes(), 0);
            }

            /* Execution error */
            object[] operationResult = new object[] { false, null };
            bool protectionApplied = false;

            currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
            currentOperationLabelAttribute.ChangeFromString(this, Properties.Resources.DownloadingParameters);
            warningLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH) as StringAttribute;
            warningLabelAttribute.ChangeFromString(this, Properties.Resources.Upload_Warning);
            progressBarValueAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH) as Int16Attribute;

            // Reset before connecting so results of an earlier run are not mixed into this one.
            iocConnection.Reset();
            bool connected = this.Connect();

            if (connected)
            {
                // Download-only downgraded mode blocks this transfer and only raises a warning;
                // protection handling and the EEPROM save below still run.
                if (DowngradedCom() && DowngradedMode() == _DOWNLOAD_ONLY_MODE)
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Properties.Resources.ERROR_UPLOAD_ABORTED_FIRMWARE_VERSION);
                }
                else
                {
                    // A compatibility prompt is shown only for a downgraded link whose mode is not
                    // neutral; refusal disconnects and resets the status bar before returning
                    // failure.
                    if (DowngradedCom() && CompatibilityMode() != _NUTRAL_CMPT_MODE)
                    {
                        if (!ShowQuestionBox(serviceId, CompatibilityMode()))
                        {
                            operationResult[0] = false;
                            Disconnect();
                            // reset DTM status bar
                            currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
                            currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
                            warningLabelAttribute.ChangeFromString(this, string.Empty);
                            progressBarValueAttribute.ChangeFromString(this, "0");
                            return operationResult;
                        }
                    }
                    operationResult = LaunchTransfer(new object[0]);
                }

                // Protection is removed after the transfer; the value at index 1 is then used to
                // re-apply protection. Index 1 is read only after checking the length, and it must
                // be a boxed ushort.
                object[] offlineResult = nanoProtectiOfflineManager.ReverseDeviceProtection();
                if (offlineResult.Length > 1 && offlineResult[1] != null)
                {
                    if ((bool)operationResult[0])
                    {
                        // Protection is re-applied only after a successful transfer, so a failed
                        // transfer also forces the result to false below.
                        protectionApplied = nanoProtectiOfflineManager.ApplicationProtection((ushort)offlineResult[1]);
                    }

                    if (!protectionApplied || !(bool)offlineResult[0])
                    {
                        operationResult[0] = false;
                    }
                }

                //save to eeprom
                SaveToEEPROM();
                Disconnect();
            }

            // reset DTM status bar
            currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
            currentOperationLabelAttribute.ChangeFromString(this, string.Empty);
            warningLabelAttribute.ChangeFromString(this, string.Empty);
            progressBarValueAttribute.ChangeFromString(this, "0");

            iocConnection.Reset();

            return operationResult;
        }

        public bool SaveToEEPROM()
        {
            bool successWrite = false;
            // Same CMI command as the synchronized write service, sent in this byte order.
            byte[] dataToWrite = new byte[] { 0, 2 };
            byte destinationAddress = iocConnection.DestinationAddress;

            object[] objWriteCmiParam = protocolsManager.ExecuteCommunicationService("IocWriteObject",
                new object[] { CMIaddress,
                       NumberOfObjects, dataToWrite, destinationAddress, PortId, ACTION_ID });

            if (objWriteCmiParam != null)
            {
                successWrite = (bool)objWriteCmiParam[0];
            }

            return successWrite;
        }

        /// <summary>
        /// Method asking if the pc has the right to download all files
        /// </summary>
        /// <returns>Ability to download files into the device</returns>
        private bool DowngradedCom()
        {
            IAttribute downModeAttr = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDCOMPATH);
            return downModeAttr.AsBoolean();
        }

        /// <summary>
        /// Method asking what is the DeviceMode the device use
        /// </summary>
        /// <returns>The DeviceMode the dapi use</returns>
        private string DowngradedMode()
        {
            IAttribute downAttr = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(DOWNGRADEDMODEPATH);
            return downAttr.AsString();
        }

        /// <summary>
        /// Method get the compatibility mode
        /// </summary>
        /// <returns>The type of compatibility</returns>
        private string CompatibilityMode()
        {
            IAttribute compAttr = (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(COMPATIBILITYMODEPATH);
            return compAttr.AsString();
        }

        /// <summary>
        /// Word index 2 of the identification object read at this address holds the packed version;
        /// a short or failed read returns a one-element array, and indexing it then throws.
        /// </summary>
        private string GetDeviceFirmwareVersion()
        {
            ushort[] productVersion = GetUShortValues(DRIVE_SERIAL_NUMBER_ADDRESS);
            string deviceFirmwareVersion = FormatVersionToString(productVersion[VSPE_INDEX]);
            return deviceFirmwareVersion;
        }

        private string GetDTMFirmwareVersion()
        {
            IAttribute attr = (IAttribute)systemDevice.ParametersManager.GetElement(firmwarePath);
            return attr.AsString();
        }

        private ushort[] GetUShortValues(byte address)
        {
            ushort[] ret = null;

            // A separate connection is opened for this read; it is closed in finally when the read
            // reply was well formed, else right after the read.
            object[] connect = protocolsManager.Connect();

            if (connect != null && connect.Length > 0 && (bool)connect[0])
            {
                object[] readIocObjResult = protocolsManager.ExecuteCommunicationService(GET_OBJECT, new object[] { SYSTEM_DEVICE_ADD, PORT_ID, ACTION_ID, address, NumberOfObjects });

                // The reply must be exactly a success flag plus an object array whose second item
                // holds the raw bytes.
                if (readIocObjResult != null && readIocObjResult.Length == 2 && (bool)readIocObjResult[0] && readIocObjResult[1].GetType() == typeof(Object[]))
                {
                    try
                    {
                        object[] dataObj = (object[])readIocObjResult[1];
                        ret = ByteToShort((byte[])dataObj[1]);
                    }
                    catch (Exception)
                    {
                        // A malformed payload becomes a single zero word instead of an exception.
                        ret = new ushort[1];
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

                if (ret == null)
                {
                    ret = new ushort[1];
                }
            }

            return ret;
        }

        ///FormatVersionToString
        ///This function recovery the firmware and subversion on 2 octets with the drive product version and format to string
        ///
        public string FormatVersionToString(ushort productVersionCoupled)
        {
            string version;
            byte mostSignificantByte = GetMostSignificantByte(productVersionCoupled);
            byte leastSignificantByte = GetLeastSignificantByte(productVersionCoupled);
            // Only the high byte is used: its upper nibble is the version and its lower nibble the
            // subversion. For example 0x2300 gives "V2.3IEXX"; the low byte is read but not used.
            byte firmwareVersionCoded = (byte)((mostSignificantByte >> 4) & 0x0F);
            byte subversionCoded = (byte)(mostSignificantByte & 0x0F);
            version = "V" + firmwareVersionCoded.ToString("X") + "." + subversionCoded.ToString("X") + "IEXX";
            return version;
        }
        ///GetLeastSignificantByte
        ///This function recovery the least significant byte
        ///
        ///
        public byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & 0xFF);
        }
        ///GetMostSignificantByte
        ///This function recovery the most significant byte
        ///
        ///
        public byte GetMostSignificantByte(ushort code)
        {
            return (byte)(code >> 8);
        }

        /// <summary>
        /// Converts a table of 8-bit byte values in a table of 16-bit values.
        /// The initial table should be arranged as follows:
        /// - upper 8 bits of the first 16-bit value
        /// - down 8-bit of the first 16-bit value
        /// - upper 8 bits of the second 16-bit value
        /// - down 8-bit of the second 16-bit value
        /// - etc..
        /// </summary>
        /// <param name="bytesArray">the card table to convert</param>
        /// <returns>the converted table</returns>
        public ushort[] ByteToShort(byte[] bytesArray)
        {
            ushort[] conv = null;
            // Empty or odd-length input returns null, not a partial array.
            if (bytesArray.Length > 0 && bytesArray.Length % 2 == 0)
            {
                int len = bytesArray.Length / 2;
                conv = new ushort[len];
                for (int i = 0; i < len; i++)
                {
                    // Bytes are paired high then low; for example {0x12, 0x34} gives 0x1234.
                    conv[i] = GetWord(bytesArray[i * 2], bytesArray[(i * 2) + 1]);
                }
            }

            return conv;
        }

        /// <summary>
        /// Show a ComplexDialogBox depends to system compatibility mode
        /// </summary>
        /// <param name="currentServiceId">current service Id</param>
        /// <param name="compatibilityMode">current compatibility Mode</param>
        /// <returns>user choice</returns>
        public bool ShowQuestionBox(string currentServiceId, string compatibilityMode)
        {
            string message = "";
            bool downloadOperation = true;
            // Only the two inconsistent modes show a dialog and refuse the download; all other
            // modes, including unknown ones, allow it.
            switch (compatibilityMode)
            {
                case _DRIVE_SUP_MODE:
                case _DRIVE_LESS_MODE:
                case _DOWNLOAD_ONLY_MODE:
                case _NONE_MODE:
                    break;
                case _DRIVE_INCONST_CMPT_MODE:
                    message = Properties.Resources.FWC_STMT_DOWNLOAD_DRIVE_INCONST;
                    downloadOperation = false;
                    break;
                case _DEVICE_INCONST_CMPT_MODE:
                    message = Properties.Resources.FWC_STMT_DOWNLOAD_DEVICE_INCONST;
                    downloadOperation = false;
                    break;
                default:               
                    break;
            }
            if (!message.Equals(""))
            {
                object[] complexDialogBoxParameters = new object[]{
                    message
                    };
                DisplayModalDialogBox("FirmwareIncompatibilityDialogBox", complexDialogBoxParameters);
            }
            return downloadOperation;
        }

        /// <summary>
        /// Transfert Device Configuration :
        /// Get Path ACF , PRG and RAC files are in
        /// </summary>
        /// <param name="arguments">arguments of DoExecute method</param>
        /// <returns>The result of Configuration Transfert</returns>
        protected override bool TransfertDeviceConfiguration(object[] arguments)
        {
            bool operationResult = false;

            // A null file list means nothing could be found to send, so the download is reported
            // as not started.
            IList<FileId> fileIds = GetListOfFiles( SYSTEM_DEVICE_ADD, ACTION_ID);


            if (fileIds != null)
            {
                operationResult = DownloadFilesManager(fileIds, SYSTEM_DEVICE_ADD);
            }
            else
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Important, Properties.Resources.ERROR_DOWNLOAD_NOT_STARTED);
            }

            return operationResult;
        }

        /// <summary>
        /// Manage the download of files handled by the file family (ELF and SYS annex)
        /// </summary>
        /// <param name="fileIds">The identifiers of the files to download</param>
        /// <param name="deviceAddress">The address of the device to download</param>
        /// <returns>The result of the download operation</returns>
        private bool DownloadFilesManager(IList<FileId> fileIds, byte deviceAddress)
        {
            bool downloadOperationResult = false;

            IList<DeviceId> deviceIds = ComputeDeviceId();

            // Files are sent only after the system is opened for download, and CloseSystem always
            // follows a successful open, even when a file failed.
            bool openSystemOperationResult = OpenSystemForDownload(deviceIds, deviceAddress, ACTION_ID);

            if (openSystemOperationResult)
            {
                downloadOperationResult = DownloadFiles(fileIds, deviceAddress);

                // The interruption screen warns that a partial download can leave the drive in a
                // bad state.
                if(!downloadOperationResult)
                {
                    //ErrorMessage
                    DisplayModalDialogBox(_TransferInterruptionDangerScreenGuiId, null);
                }
                CloseSystem(ACTION_ID);
            }
            else
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Important, resources.GetString("ErrorDownload"));
            }

            return downloadOperationResult;
        }

        /// <summary>
        /// Downloads the elf files which are: application ELF file, SYS annex and boot ELF
        /// </summary>
        /// <param name="fileIds">The id of the files to download</param>
        /// <param name="deviceAddress">The address of the file to download</param>
        /// <returns>the result of the download operation</returns>
        private bool DownloadFiles(IList<FileId> fileIds, byte deviceAddress)
        {
            bool elfsResult = true;
            bool bOperationResult;
            String displayMessage = resources.GetString("DownloadParameters");
            uint cptFile = 1;
            //Get the total number of elf files and sys annexes for the drive identified
            uint numberOfElfFiles = (uint)fileIds.Count;

            // The progress bar is started only when there are files; with no files the loop does
            // nothing and the result stays true.
            if (numberOfElfFiles > 0)
            {
                //display progress with initial position of the progress bar
                NotifyProgress(displayMessage, numberOfElfFiles, 0);
            }

            //get each file from PGDI file collection
            foreach (FileId fileId in fileIds)
            {
                string virtualFileName = fileId.ToString();

                // A file missing from the device model, an unreadable one, or a failed send stops
                // the loop and fails the whole download; a null content is skipped and still
                // counts as progress.
                if (deviceModel.FileExists(virtualFileName, "V1"))
                {
                    byte[] fileContent = null;
                    try
                    {
                        fileContent = deviceModel.GetFileContent(
                            virtualFileName, "V1");
                    }
                    catch (Exception)
                    {
                        elfsResult = false;
                        break;
                    }

                    if (fileContent != null)
                    {
                        bOperationResult = DownloadFile(deviceAddress,
                                                        ACTION_ID,
                                                        fileId,
                                                        fileContent);

                        if (!bOperationResult)
                        {
                            elfsResult = false;
                            break;
                        }
                    }
                }
                else
                {
                    elfsResult = false;
                    break;
                }

                // Update progress bar
                NotifyProgress(displayMessage, numberOfElfFiles, cptFile);
                cptFile++;
            }

            // Return the result
            return elfsResult;
        }

        /// <summary>
        /// Display the complex dialog box
        /// </summary>
        /// <param name="panelId">The dialog box panel identifier</param>
        /// <param name="userData">An array of parameters</param>
        /// <returns>Complex dialog box return code</returns>
        public int DisplayModalDialogBox(String panelId, params object[] userData)
        {
            int dialogBoxButton = 0;

            IList<FunctionsManagerBrick> functionsManagerBricks = kernel.ElementsProvider.GetElements<FunctionsManagerBrick>();

            // With no functions manager the dialog is not shown and 0 is returned as the button
            // code.
            if (functionsManagerBricks.Count > 0)
            {
                FunctionsManagerBrick funcMgrBrick = functionsManagerBricks[0];
                object[] operationResult;

                // Only the interruption screen is drawn without a border.
                if (panelId == _TransferInterruptionDangerScreenGuiId)
                    operationResult = funcMgrBrick.DisplayComplexDialogBoxNoBorder(panelId, userData);
                else
                    operationResult = funcMgrBrick.DisplayComplexDialogBox(panelId, userData);

                dialogBoxButton = (int)operationResult[0];
            }

            return dialogBoxButton;
        }
    }
}
