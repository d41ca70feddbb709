namespace Nano3DriveV1DeviceServices.Download
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using ArchitectureLayer.Architecture.Attributes;
    using ArchitectureLayer.Services;
    using DD.FM.Architecture;
    using DD.SysDev.Architecture;
    using Nano3DriveV1DeviceServices.Common;
    using Nano3DriveV1DeviceServices.Upload;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Parameters;
    using Properties;
    using PrtMgr = DD.ProtMgr.Architecture;

    /// <summary>
    /// Drive download service
    /// </summary>
    [DefaultService(true)]
    public class DownloadDriveV1 : TransferService
    {
        #region Fields
        private const string _FunctionNameDisplayComplexDialogBox = "DisplayComplexDialogBox";
        private const string _ErrorMsgCanNotGetAFunctionsManagerBrick = "{0}-{1} : can not get a functions manager brick";

        private const byte DRIVE_SERIAL_NUMBER_ADDRESS = 0x80;
        private const int VSPE_INDEX = 2;
        private const string GET_OBJECT = "ReadIdentificationObject";
        private const byte SYSTEM_DEVICE_ADD = 0x01;
        private const byte PORT_ID = 0x0;
        private const string READ_OBJECT_ACTION_ID = "ReadObjectAction";

        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";

        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE =
            "DEVICE_INCONSISTENT";

        // Downgraded communication path
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States"
            + "|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|"
            + "ATB#value";

        // Downgraded mode path
        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States"
            + "|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|"
            + "ATB#value";

        // Compatibility mode path
        private const string COMPATIBILITYMODEPATH = "MDL#Environment|"
            + "CFG#States|"
            + "CFG#AdditionnalStates|CFG#CommunicationMode|"
            + "PRM#CompatibilityMode|ATB#value";
        private const string DOWNLOAD_DEVICE_SERVICE_ID = "DownloadDevice";
        private const string ACTION_ID = "DownloadDriveV1";
        public const int _UserChoiceIndex = 0;
        private const string _TransferInterruptionDangerScreenGuiId =
            "TransferInterruptionDangerScreen";
        // Warning label path
        private const string WARNINGLABEL_PATH =
          "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|"
        + "ATB#label.Text";

        // CurrentOperation_Label Path
        private const string CURRENTOPERATION_LABEL =
            "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|"
            + "ATB#label.Text";
        private const string PROGRESSBARVALUE_PATH =
            "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|"
            + "ATB#progressBar.Value";

        /// <summary>
        /// Current servive identifier.
        /// </summary>
        private readonly string serviceId = string.Empty;

        #region Firmware paths

        //Device path of Firmware Version
        private const string firmwarePath = "MDL#Topology"
            + "|CFG#Drive_Temp|PRM#Drive_Identification|"
            + "ATB#Drive_Firmware Version";

        private readonly IDeviceBrick currentDevice;
        private readonly DeviceBrick systemDevice;
        /// <summary>
        /// Nano protection management object
        /// </summary>
        private readonly NanoProtectiOfflineManager nanoProtectiOfflineManager;

        private const byte NumberOfObjects = 1;
        private const byte PortId = 0;
        #endregion

        private StringAttribute warningLabelAttribute;
        private StringAttribute currentOperationLabelAttribute;
        private Int16Attribute progressBarValueAttribute;

        /// <summary>
        /// Check for device transfer compability object
        /// </summary>
        private readonly CheckForTransfertCompability
            checkForTransfertCompatibility;

        /// <summary>
        /// IParameter object.
        /// </summary>
        private IParameter CMI_Param;

        /// <summary>
        /// CMI Address
        /// </summary>
        private UInt32 CMIaddress;
        #endregion

        /// <summary>
        /// Initializes a new instance of the "download drive service" class.
        /// </summary>
        /// <param name="serviceOwner">
        /// Service's owner identifier
        /// </param>
        public DownloadDriveV1(IDeviceBrick serviceOwner)
            : base(DOWNLOAD_DEVICE_SERVICE_ID, serviceOwner)
        {
            this.serviceId = DOWNLOAD_DEVICE_SERVICE_ID;

            this.currentDevice = serviceOwner;

            this.nanoProtectiOfflineManager =
                new NanoProtectiOfflineManager(
                    (DeviceBrick)this.currentDevice);

            this.checkForTransfertCompatibility = new
                CheckForTransfertCompability(
                (DeviceBrick)this.currentDevice, SYSTEM_DEVICE_ADD,
                    DOWNLOAD_DEVICE_SERVICE_ID);

            // The root device owns the status bar and environment settings read through
            // ExtraDataParametersManager.
            this.systemDevice = (DeviceBrick)this.GetRootDevice(
                (DeviceBrick)this.currentDevice);
        }

        #region Methods

        /// <summary>
        /// Find Root Device
        /// </summary>
        /// <param name="deviceBrick">
        /// Device Brick object
        /// </param>
        /// <returns>
        /// Device Brick object
        /// </returns>
        protected IDeviceBrick GetRootDevice(DeviceBrick deviceBrick)
        {
            IDeviceBrick tempDevice = deviceBrick;

            // Walks up the parent chain to the top device; a device that is its own parent ends
            // the walk instead of looping forever.
            while (tempDevice.ParentDevice != null)
            {
                if (tempDevice.ParentDevice == tempDevice)
                {
                    break;
                }

                tempDevice = tempDevice.ParentDevice;
            }

            return tempDevice;
        }

        /// <summary>
        /// Executes just before the DoExecute()
        /// </summary>
        /// <returns>
        /// Before Execution returns the true or false
        /// </returns>
        public override bool BeforeExecute()
        {
            // The label is fetched again on every call rather than cached, so each method works
            // even if no earlier one ran.
            currentOperationLabelAttribute
                = (StringAttribute)systemDevice.ExtraDataParametersManager.
                GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.
                ChangeFromString(this, Resources.DownloadingParameters);
            return base.BeforeExecute();
        }

        /// <summary>
        /// End of execution fires when download get completed
        /// successfully or interrput with error infrom Service Manager.
        /// </summary>
        public override void EndExecute()
        {

            // Clears the current-operation label whether the download succeeded or failed.
            currentOperationLabelAttribute
               = (StringAttribute)systemDevice.ExtraDataParametersManager.
               GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.
                ChangeFromString(this, string.Empty);
            base.EndExecute();
        }

        /// <summary>
        /// Execute method
        /// </summary>
        /// <param name="arguments">
        /// Input argument(s) from service consumer
        /// </param>
        /// <returns>
        /// Output argument(s) to service consumer
        /// </returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            //Get CMIStatus parameter address 
            this.CMI_Param = (IParameter)
                this.currentDevice.ParametersManager.GetElement(
                "MDL#DeviceParameters|CFG#RAM|PRM#CMI");
            // When the CMI parameter is absent CMIaddress keeps its previous value (zero on first
            // run), and SaveToEEPROM writes to that address.
            if (this.CMI_Param != null)
            {
                // mbAddress bytes are read as a 16-bit value in machine byte order and widened to
                // UInt32; AsBytes must return at least two bytes.
                this.CMIaddress = BitConverter.ToUInt16
                    (this.CMI_Param.GetAttribute("mbAddress")
                    .AsBytes(), 0);
            }
            bool nanoprotSuccess = false;
            object[] result = { false, null };
            currentOperationLabelAttribute
                       = (StringAttribute)systemDevice.ExtraDataParametersManager.
                       GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.
                ChangeFromString(this, Resources.DownloadingParameters);
            warningLabelAttribute
               = (StringAttribute)systemDevice.ExtraDataParametersManager.
               GetAttribute(WARNINGLABEL_PATH);
            warningLabelAttribute.
                ChangeFromString(this, Resources.Upload_Warning);
            progressBarValueAttribute
               = (Int16Attribute)systemDevice.ExtraDataParametersManager.
               GetAttribute(PROGRESSBARVALUE_PATH);

            // Reset before connecting so the link starts from a known state; it is reset again at
            // the end of DoExecute.
            this.iocConnection.Reset();
            bool connect = this.Connect();

            if (connect)
            {
                // In downgraded communication with DOWNLOAD_ONLY mode only a warning is raised and
                // no transfer happens, yet the protection, EEPROM and disconnect steps below still
                // run and result stays { false, null }.
                if (DowngradedCom() && DowngradedMode() == _DOWNLOAD_ONLY_MODE)
                {
                    this.kernel.ServicesManager.NotifyError(
                    ErrorLevel.Warning,
                    Resources.ERROR_UPLOAD_ABORTED_FIRMWARE_VERSION);
                }
                else
                {
                    // The question box is shown only in downgraded communication with a
                    // non-neutral compatibility mode; the mode is read twice, once for the test
                    // and once for the dialog.
                    if (DowngradedCom() && CompatibilityMode() != _NUTRAL_CMPT_MODE
                        && !this.ShowQuestionBox(serviceId, CompatibilityMode()))
                    {
                        // On refusal the method returns early, so protection handling and the
                        // EEPROM save are skipped; the status bar is cleared here because the
                        // common cleanup at the end is bypassed, though iocConnection is not reset
                        // on this path.
                        result[0] = false;
                        Disconnect();
                        currentOperationLabelAttribute
                           = (StringAttribute)systemDevice.ExtraDataParametersManager.
                           GetAttribute(CURRENTOPERATION_LABEL);
                        currentOperationLabelAttribute.
                            ChangeFromString(this, string.Empty);
                        warningLabelAttribute.
                            ChangeFromString(this, string.Empty);
                        progressBarValueAttribute.
                            ChangeFromString(this, "0");

                        return result;
                    }

                    result = this.LaunchTransfer(new object[0]);
                }

                object[] protectionResult =
                    this.nanoProtectiOfflineManager.ReverseDeviceProtection();
                // ReverseDeviceProtection must yield at least two elements here: index 1 holds a
                // ushort protection value and index 0 a success flag; a shorter result skips this
                // block entirely.
                if (protectionResult.Length > 1 && protectionResult[1] != null)
                {
                    // Protection is re-applied only when the transfer itself succeeded; a failed
                    // transfer leaves nanoprotSuccess false, so result[0] stays false below.
                    if ((bool)result[0])
                    {
                        nanoprotSuccess =
                            this.nanoProtectiOfflineManager.ApplicationProtection(
                                (ushort)protectionResult[1]);
                    }

                    // Either a failed reverse step or a failed re-application marks the whole
                    // download as failed even if the file transfer succeeded.
                    if (!nanoprotSuccess || !(bool)protectionResult[0])
                    {
                        result[0] = false;
                    }
                }

                // Runs whenever the connection succeeded, including after an aborted or failed
                // transfer, and always before Disconnect because it writes over the open link.
                SaveToEEPROM();
                Disconnect();
            }

            currentOperationLabelAttribute
                = (StringAttribute)systemDevice.ExtraDataParametersManager.
                GetAttribute(CURRENTOPERATION_LABEL);
            currentOperationLabelAttribute.
                ChangeFromString(this, string.Empty);
            warningLabelAttribute.
                ChangeFromString(this, string.Empty);
            progressBarValueAttribute.
                ChangeFromString(this, "0");
            this.iocConnection.Reset();

            return result;
        }

        /// <summary>
        /// Save communications parameter to EEPROM.
        /// </summary>
        /// <returns>True, when success.</returns>
        public bool SaveToEEPROM()
        {
           bool success = false;

            // Two-byte payload with only the second byte set to 2; the first byte stays zero.
            byte[] dataToSend = new byte[2];
            dataToSend[1] = 2;

            byte deviceAddress = iocConnection.DestinationAddress;

            object[] res = this.protocolsManager.ExecuteCommunicationService(
                "IocWriteObject",
                new object[]
                {
                    CMIaddress,
                    NumberOfObjects,
                    dataToSend,
                    deviceAddress,
                    PortId,
                    ACTION_ID
                }
                );

            // A null reply counts as failure; the return value is ignored by DoExecute.
            if (res != null)
            {
                success = (bool)res[0];
            }

            return success;
        }

         /// <summary>
        /// To Decide whether the pop-up should be shown
        /// </summary>
        /// <returns>
        /// True when the communication is downgraded
        /// </returns>
        private bool DowngradedCom()
        {
            IAttribute downgradedComAttribute = (IAttribute)
                systemDevice.ExtraDataParametersManager.
                GetElement(DOWNGRADEDCOMPATH);

            return downgradedComAttribute.AsBoolean();
        }
        /// <summary>
        /// Get downgraded mode
        /// </summary>
        /// <returns>
        /// The downgraded mode
        /// </returns>
        private string DowngradedMode()
        {
            IAttribute downgradedModeAttribute = (IAttribute)
                systemDevice.ExtraDataParametersManager.GetElement
                (DOWNGRADEDMODEPATH);

            return downgradedModeAttribute.AsString();
        }

        /// <summary>
        /// Get compatibility mode
        /// </summary>
        /// <returns>
        /// The compatibility mode
        /// </returns>
        private string CompatibilityMode()
        {

            IAttribute compatibilityModeAttribute =
                (IAttribute)systemDevice.ExtraDataParametersManager.GetElement(
                COMPATIBILITYMODEPATH);

            return compatibilityModeAttribute.AsString();
        }

        /// <summary>
        /// This method returns the drive version.
        /// </summary>
        /// <returns>
        /// Drive version.
        /// </returns>
        private string GetDeviceFirmwareVersion()
        {

            // GetUShortValues may return null when the connection fails, or a single-element array
            // on a read failure; indexing VSPE_INDEX (2) then throws.
            ushort[] values = this.GetUShortValues(DRIVE_SERIAL_NUMBER_ADDRESS);
            string version = this.FormatVersionToString(values[VSPE_INDEX]);

            return version;
        }

        /// <summary>
        /// get dtm firmware version
        /// </summary>
        /// <returns>
        /// dtm firmware version
        /// </returns>
        private string GetDTMFirmwareVersion()
        {
            IAttribute firmwareVersionAttribute = (IAttribute)
                systemDevice.ParametersManager.GetElement(
                firmwarePath);

            return firmwareVersionAttribute.AsString();
        }

        /// <summary>
        /// This method returns GetUShortValues.
        /// </summary>
        /// <param name="address">The address<see cref="byte" />.</param>
        /// <returns>The <see cref="ushort" />.</returns>
        private ushort[] GetUShortValues(byte address)
        {
            ushort[] values = null;

            // Opens its own connection, and disconnects whatever the shape of the reply.
            object[] connectResult = protocolsManager.Connect();
            if (connectResult != null && connectResult.Length > 0 && (bool)connectResult[0])
            {
                object[] readResult = protocolsManager.ExecuteCommunicationService(
                    GET_OBJECT, new object[] { SYSTEM_DEVICE_ADD, PORT_ID,
                    ACTION_ID, address, NumberOfObjects });

                // A valid reply has exactly two elements: a success flag and an object array whose
                // element 1 holds the raw bytes.
                if (readResult != null && readResult.Length == 2 && (bool)readResult[0]
                    && readResult[1].GetType() == typeof(object[]))
                {
                    try
                    {
                        object[] readData = (object[])readResult[1];
                        values = ByteToShort((byte[])readData[1]);
                    }
                    catch (Exception)
                    {
                        // Any conversion failure yields a single zero word instead of propagating.
                        values = new ushort[] { 0 };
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

                // ByteToShort returns null for empty or odd-length input, so this also covers
                // those cases.
                if (values == null)
                {
                    values = new ushort[] { 0 };
                }
            }

            return values;
        }

        /// <summary>
        /// This method formats the version in Hex to a String format.
        /// </summary>
        /// <param name="productVersionCoupled">
        /// The productVersionCoupled.
        /// </param>
        /// <returns>
        /// The Formatted version String.
        /// </returns>
        public string FormatVersionToString(ushort productVersionCoupled)
        {
            string formattedVersion;

            byte mostSignificantByte = GetMostSignificantByte(
                productVersionCoupled);
            byte leastSignificantByte = GetLeastSignificantByte(
                productVersionCoupled);
            // The high byte carries the version: its upper nibble is major and its lower nibble
            // minor, in hex. Example: 0x1A05 gives high byte 0x1A, so "V1.AIEXX"; the low byte is
            // computed but not used.
            byte majorVersion = (byte)((mostSignificantByte >> 4) & 0x0F);
            byte minorVersion = (byte)(mostSignificantByte & 0x0F);

            formattedVersion = "V" + majorVersion.ToString("X")
                + "."
                + minorVersion.ToString("X") + "IEXX";

            return formattedVersion;
        }

        /// <summary>
        /// This method Least Significat Byte i.e., 2 bytes of data
        /// </summary>
        /// <param name="code"> Size of the 2 byte of data</param>
        /// <returns>The least signficant byte</returns>
        public byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & 0xFF);
        }

        /// <summary>
        /// This method return most significat byte i.e.,2 bytes of data
        /// </summary>
        /// <param name="code">Size of the 2 byte of data</param>
        /// <returns>The most signficant byte</returns>
        public byte GetMostSignificantByte(ushort code)
        {
            return (byte)(code >> 8);
        }

        /// <summary>
        /// This method return the Byte ByteToShort.
        /// </summary>
        /// <param name="bytesArray"> Size of the 16bit of data</param>
        /// <returns> The Short value</returns>
        public ushort[] ByteToShort(byte[] bytesArray)
        {

            ushort[] values = null;

            // Only non-empty, even-length arrays are converted, two bytes per word; anything else
            // returns null.
            if (bytesArray.Length > 0 && (bytesArray.Length % 2) == 0)
            {
                int arraySize = bytesArray.Length / 2;
                values = new ushort[arraySize];

                for (int i = 0; i < arraySize; i++)
                {
                    // Byte order of each word depends on GetWord's argument order: first byte of
                    // the pair, then second. Example: 6 bytes give 3 words.
                    values[i] = GetWord(bytesArray[i * 2],
                             bytesArray[(i * 2) + 1]);
                }
            }

            return values;
        }

        /// <summary>
        /// To display the checkbox based on the compatibility mode
        /// </summary>
        /// <param name="currentServiceId">serive id</param>
        /// <param name="compatibilityMode">compatibility mode</param>
        /// <returns>
        /// true if the download may go on.
        /// false if an inconsistency message was displayed.
        /// </returns>
        public bool ShowQuestionBox(string currentServiceId,
            string compatibilityMode)
        {
            // Any mode other than the two inconsistent ones lets the download continue without a
            // dialog.
            bool returnValue = true;
            string messageToBeDisplayed = "";

            switch (compatibilityMode)
            {
                case _DRIVE_SUP_MODE:
                    // DRIVE_SUP, show nothing.
                    break;

                case _DRIVE_INCONST_CMPT_MODE:
                    {
                        messageToBeDisplayed =
                            Properties.Resources.FWC_STMT_DOWNLOAD_DRIVE_INCONST;
                        returnValue = false;
                    }
                    // Message drive inconsistent.

                    break;

                case _DEVICE_INCONST_CMPT_MODE:
                    {
                        messageToBeDisplayed =
                            Properties.Resources.FWC_STMT_DOWNLOAD_DEVICE_INCONST;
                        returnValue = false;
                    }
                    // Message Device Inconsistent.

                    break;
                default:
                    break;
            }

            // A message is set only in the inconsistent cases, so the dialog appears exactly when
            // false is returned.
            if (!messageToBeDisplayed.Equals(""))
            {
                this.DisplayModalDialogBox(
                    "FirmwareIncompatibilityDialogBox",
                    messageToBeDisplayed);
            }

            return returnValue;
        }

        /// <summary>
        /// Starts the transfer on the serial link in order to download drive
        /// configuration.
        /// </summary>
        /// <param name="arguments">
        /// Input arguments:
        ///             Empty
        /// </param>
        /// <returns>
        /// TRUE if transfer successfully executed, FALSE otherwise
        /// </returns>
        protected override bool TransfertDeviceConfiguration(object[] arguments)
        {
            bool result = false;

            // Retrieve all the files to upload
            IList<FileId> listOfFile = this.GetListOfFiles(SYSTEM_DEVICE_ADD, ACTION_ID);

            if (listOfFile != null)
            {
                result = this.DownloadFilesManager(listOfFile, SYSTEM_DEVICE_ADD);
            }
            else
            {
                this.kernel.ServicesManager.NotifyError(ErrorLevel.Error,
                    Resources.ERROR_DOWNLOAD_NOT_STARTED);
            }

            return result;
        }

        private bool DownloadFilesManager(IList<FileId> fileIds,
            byte deviceAddress)
        {
            bool success = false;
            var deviceIds = ComputeDeviceId();
            bool openSystemSuccess = this.OpenSystemForDownload(deviceIds,
                deviceAddress, ACTION_ID);

            // CloseSystem is called only when opening succeeded, and always in that case, even
            // after a failed download.
            if (openSystemSuccess)
            {
                success = this.DownloadFiles(fileIds, deviceAddress);

                if (!success)
                {
                    // The interruption screen is shown before closing the system so the user sees
                    // the failure while it is still open.
                    this.DisplayModalDialogBox(
                          _TransferInterruptionDangerScreenGuiId,
                            null);
                }

                this.CloseSystem(ACTION_ID);
            }
            else
            {
                this.kernel.ServicesManager.NotifyError(
                     ErrorLevel.Error, resources.GetString("ErrorDownload"));
            }

            return success;
        }

        /// <summary>
        /// Download all the files.
        /// </summary>
        /// <param name="fileIds">
        /// The fileIds.
        /// </param>
        /// <param name="deviceAddress">
        /// The deviceAddress.
        /// </param>
        /// <returns>
        /// True when downloaded successfully, False otherwise.
        /// </returns>
        private bool DownloadFiles(IList<FileId> fileIds, byte deviceAddress)
        {
            bool success = true;
            bool fileSuccess;

            string downloadParameters = resources.GetString("DownloadParameters");

            // Progress counts from 1 after each file; the first call reports 0 of N before any
            // transfer.
            uint i = 1;
            uint numberOfFiles = (uint)fileIds.Count;

            if (numberOfFiles > 0)
            {
                NotifyProgress(downloadParameters, numberOfFiles, 0);
            }

            foreach (FileId fileId in fileIds)
            {
                string fileIdName = fileId.ToString();
                // A missing file stops the whole download; nothing after it is sent.
                if (this.deviceModel.FileExists(fileIdName, "V1"))
                {
                    byte[] fileContent = null;

                    try
                    {
                        fileContent =
                            this.deviceModel.GetFileContent(fileIdName, "V1");
                    }
                    catch (Exception)
                    {
                        success = false;
                        break;
                    }

                    // A null content is skipped without failing and progress still advances.
                    if (fileContent != null)
                    {
                        fileSuccess = this.DownloadFile(deviceAddress, ACTION_ID,
                            fileId, fileContent);

                        if (!fileSuccess)
                        {
                            success = false;
                            break;
                        }
                    }
                }
                else
                {
                    success = false;
                    break;
                }

                NotifyProgress(downloadParameters, numberOfFiles, i);
                i++;
            }

            return success;
        }

        /// <summary>
        /// Displays a focused user notification within a modal context.
        /// </summary>
        /// <param name="panelId">GuiId of the dialog box.</param>
        /// <param name="userData">Data passed to the dialog box.</param>
        /// <returns>Function execution result.</returns>
        public int DisplayModalDialogBox(string panelId, params Object[] userData)
        {
            // Return Value
            int dialogBoxButton = 0;

            IList<FunctionsManagerBrick> functionManagerBricks = this.kernel.
                ElementsProvider.GetElements<FunctionsManagerBrick>();
            // With no functions manager brick nothing is displayed and 0 is returned.
            if (functionManagerBricks.Count > 0)
            {
                FunctionsManagerBrick functionsManagerBrick = functionManagerBricks[0];
                Object[] functionResult = null;
                // The interruption screen uses the borderless dialog; all others use the standard
                // one.
                if (panelId == _TransferInterruptionDangerScreenGuiId)
                {
                    functionResult = functionsManagerBrick.DisplayComplexDialogBoxNoBorder(panelId, userData);
                }
                else
                {
                     functionResult = functionsManagerBrick.DisplayComplexDialogBox(panelId, userData);
                }                
                // The first element of the dialog result is expected to be an int.
                dialogBoxButton = (int)functionResult[0];
            }            

            return dialogBoxButton;
        }


        #endregion

    }
}
