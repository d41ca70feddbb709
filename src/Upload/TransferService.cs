using System.Collections.Generic;
using System.Resources;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using Nano3DriveV1DeviceServices.Common;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Upload
{
    /// <summary>
    /// Base of the services that transfer the configuration files between the drive and its
    /// model: the link, the file exchanges and the progress shown in the status bar.
    /// </summary>
    public abstract class TransferService : SynchronousService
    {
        #region Constants and fields
        /// <summary>
        /// The model of the drive's parameters and files.
        /// </summary>
        private const string MODEL_ID = "DeviceParameters";

        /// <summary>
        /// The RSMI parameter, read before an upload.
        /// </summary>
        private const string RSMI_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#RSMI";

        /// <summary>
        /// The TUN parameter, read before an upload.
        /// </summary>
        private const string TUN_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#TUN";

        /// <summary>
        /// The product id the project is made for, in the system device's Topology model.
        /// </summary>
        private const string PRODUCT_ID_PATH = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Product Id";

        /// <summary>
        /// The label of the current operation in the status bar.
        /// </summary>
        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";

        /// <summary>
        /// The progress bar value, in percent.
        /// </summary>
        private const string PROGRESSBARVALUE_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value";

        /// <summary>
        /// The attribute that holds the address of a parameter in the drive.
        /// </summary>
        private const string IOC_ADDRESS_ATTRIBUTE = "mbAddress";

        /// <summary>
        /// The attribute that receives the value read.
        /// </summary>
        private const string VALUE_ATTRIBUTE = "Value";

        /// <summary>
        /// Reads the ids of the files of the drive.
        /// </summary>
        private const string READ_FILE_LIST_REQUEST_ID = "ReadFileList";

        /// <summary>
        /// Opens the drive to receive files; it checks the device ids.
        /// </summary>
        private const string OPEN_SYSTEM_FOR_DOWNLOAD_REQUEST_ID = "OpenSystemForDownload";

        /// <summary>
        /// Opens the drive to send files; it answers its device ids.
        /// </summary>
        private const string OPEN_SYSTEM_FOR_UPLOAD_REQUEST_ID = "OpenSystemForUpload";

        /// <summary>
        /// Writes one file into the drive.
        /// </summary>
        private const string WRITE_FILE_REQUEST_ID = "WriteFile";

        /// <summary>
        /// Reads one file of the drive.
        /// </summary>
        private const string READ_FILE_REQUEST_ID = "ReadFile";

        /// <summary>
        /// Closes what an open system request opened.
        /// </summary>
        private const string CLOSE_SYSTEM_REQUEST_ID = "CloseSystem";

        /// <summary>
        /// Reads registers at any addresses.
        /// </summary>
        private const string NON_CONSECUTIVE_READ_REQUEST_ID = "NonConsecutiveRead";

        /// <summary>
        /// Port id.
        /// </summary>
        private const byte PORT_ID = 0;

        /// <summary>
        /// The ioc exchanges with the drive.
        /// </summary>
        protected IOCConnection iocConnection;

        /// <summary>
        /// The link to the drive.
        /// </summary>
        protected IProtocolsManagerPort protocolsManager;

        /// <summary>
        /// The drive's model, which holds its files.
        /// </summary>
        protected IModel deviceModel;

        /// <summary>
        /// The project's texts.
        /// </summary>
        protected ResourceManager resources;

        /// <summary>
        /// The RSMI parameter of RAM.
        /// </summary>
        protected IParameter rsmiParam;

        /// <summary>
        /// The TUN parameter of RAM.
        /// </summary>
        protected IParameter tunParam;

        /// <summary>
        /// The device transferred, owner of the service.
        /// </summary>
        protected IDeviceBrick deviceToUpload;

        /// <summary>
        /// The system device, root of the owner.
        /// </summary>
        protected DeviceBrick systemDeviceBrick;

        /// <summary>
        /// True while the link is open by Connect.
        /// </summary>
        private bool connected;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the TransferService class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceOwner">The device transferred.</param>
        protected TransferService(string serviceId, IDeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
            this.deviceToUpload = serviceOwner;
            this.protocolsManager = serviceOwner.ProtocolsManager;
            this.iocConnection = new IOCConnection(serviceOwner, this.protocolsManager);
            this.deviceModel = serviceOwner.ParametersManager.GetModel(MODEL_ID);
            this.resources = Properties.Resources.ResourceManager;
            this.rsmiParam = serviceOwner.ParametersManager.GetElement(RSMI_PARAMETER_PATH) as IParameter;
            this.tunParam = serviceOwner.ParametersManager.GetElement(TUN_PARAMETER_PATH) as IParameter;

            IDeviceBrick root = serviceOwner;
            while (root.ParentDevice != null && root.ParentDevice != root)
            {
                root = root.ParentDevice;
            }

            this.systemDeviceBrick = (DeviceBrick)root;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a word from its two bytes: { 0x12, 0x34 } gives 0x1234.
        /// </summary>
        /// <param name="high">The most significant byte.</param>
        /// <param name="low">The least significant byte.</param>
        /// <returns>The word.</returns>
        public ushort GetWord(byte high, byte low)
        {
            return (ushort)((high << 8) | low);
        }

        /// <summary>
        /// Transfers the configuration of the device.
        /// </summary>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>True when every file was transferred.</returns>
        protected abstract bool TransfertDeviceConfiguration(object[] arguments);

        /// <summary>
        /// Runs the transfer.
        /// </summary>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>{ success, null }.</returns>
        protected object[] LaunchTransfer(object[] arguments)
        {
            return new object[] { this.TransfertDeviceConfiguration(arguments), null };
        }

        /// <summary>
        /// Opens the link to the drive. A link opened before by another stays open after
        /// Disconnect.
        /// </summary>
        /// <returns>True when the link is open.</returns>
        protected bool Connect()
        {
            if (!this.connected)
            {
                object[] reply = this.protocolsManager.Connect();
                this.connected = reply != null && reply.Length > 0 && reply[0] is bool && (bool)reply[0];
            }

            return this.connected;
        }

        /// <summary>
        /// Closes what Connect opened; a second call does nothing.
        /// </summary>
        protected void Disconnect()
        {
            if (this.connected)
            {
                this.connected = false;
                this.protocolsManager.Disconnect();
            }
        }

        /// <summary>
        /// Reads the list of the files of the drive.
        /// </summary>
        /// <param name="deviceAddress">The address of the drive.</param>
        /// <param name="actionId">The action.</param>
        /// <returns>The ids of the files, null on failure.</returns>
        protected IList<FileId> GetListOfFiles(byte deviceAddress, string actionId)
        {
            List<FileId> fileIds = null;
            object[] reply = this.protocolsManager.ExecuteCommunicationService(READ_FILE_LIST_REQUEST_ID, deviceAddress, PORT_ID, actionId);
            byte[] buffer = this.iocConnection.CheckError(reply, "Read file list failed") && reply.Length > 1 ? reply[1] as byte[] : null;
            if (buffer != null)
            {
                fileIds = new List<FileId>();
                for (int offset = 0; offset + FileId._Size <= buffer.Length; offset += FileId._Size)
                {
                    FileId fileId = new FileId();
                    fileId.FromBuffer(buffer, offset);
                    fileIds.Add(fileId);
                }
            }

            return fileIds;
        }

        /// <summary>
        /// Gets the ids of the device the project is made for.
        /// </summary>
        /// <returns>Its product id; empty when the model has none.</returns>
        protected IList<DeviceId> ComputeDeviceId()
        {
            List<DeviceId> deviceIds = new List<DeviceId>();
            IAttribute productId = this.systemDeviceBrick.ParametersManager.GetAttribute(PRODUCT_ID_PATH);
            if (productId != null)
            {
                deviceIds.Add(new DeviceId((ushort)productId.AsObject()));
            }

            return deviceIds;
        }

        /// <summary>
        /// Opens the drive to receive files; the drive refuses other device ids than its own.
        /// </summary>
        /// <param name="deviceIds">The ids of the device the files are made for.</param>
        /// <param name="deviceAddress">The address of the drive.</param>
        /// <param name="actionId">The action.</param>
        /// <returns>True when the drive is open.</returns>
        protected bool OpenSystemForDownload(IList<DeviceId> deviceIds, byte deviceAddress, string actionId)
        {
            ushort[] ids = new ushort[deviceIds.Count];
            for (int index = 0; index < ids.Length; index++)
            {
                ids[index] = deviceIds[index].Value;
            }

            object[] reply = this.protocolsManager.ExecuteCommunicationService(OPEN_SYSTEM_FOR_DOWNLOAD_REQUEST_ID, deviceAddress, PORT_ID, actionId, ids);
            return this.iocConnection.CheckError(reply, "Open system for download failed");
        }

        /// <summary>
        /// Opens the drive to send files.
        /// </summary>
        /// <param name="actionId">The action.</param>
        /// <returns>The ids the drive answers, null on failure.</returns>
        protected IList<DeviceId> OpenSystemForUpload(string actionId)
        {
            List<DeviceId> deviceIds = null;
            object[] reply = this.protocolsManager.ExecuteCommunicationService(OPEN_SYSTEM_FOR_UPLOAD_REQUEST_ID, this.iocConnection.DestinationAddress, PORT_ID, actionId);
            ushort[] ids = this.iocConnection.CheckError(reply, "Open system for upload failed") && reply.Length > 1 ? reply[1] as ushort[] : null;
            if (ids != null)
            {
                deviceIds = new List<DeviceId>();
                foreach (ushort id in ids)
                {
                    deviceIds.Add(new DeviceId(id));
                }
            }

            return deviceIds;
        }

        /// <summary>
        /// Writes one file into the drive.
        /// </summary>
        /// <param name="deviceAddress">The address of the drive.</param>
        /// <param name="actionId">The action.</param>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="content">The content of the file.</param>
        /// <returns>True when the drive stored it.</returns>
        protected bool DownloadFile(byte deviceAddress, string actionId, FileId fileId, byte[] content)
        {
            object[] reply = this.protocolsManager.ExecuteCommunicationService(WRITE_FILE_REQUEST_ID, deviceAddress, PORT_ID, actionId, fileId.Value, content);
            return this.iocConnection.CheckError(reply, "Write file " + fileId + " failed");
        }

        /// <summary>
        /// Reads one file of the drive.
        /// </summary>
        /// <param name="deviceAddress">The address of the drive.</param>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="actionId">The action.</param>
        /// <returns>The content of the file, null on failure.</returns>
        protected byte[] UploadFile(byte deviceAddress, FileId fileId, string actionId)
        {
            object[] reply = this.protocolsManager.ExecuteCommunicationService(READ_FILE_REQUEST_ID, deviceAddress, PORT_ID, actionId, fileId.Value);
            return this.iocConnection.CheckError(reply, "Read file " + fileId + " failed") && reply.Length > 1 ? reply[1] as byte[] : null;
        }

        /// <summary>
        /// Closes what the open system request opened.
        /// </summary>
        /// <param name="actionId">The action.</param>
        /// <returns>True on success.</returns>
        protected bool CloseSystem(string actionId)
        {
            object[] reply = this.protocolsManager.ExecuteCommunicationService(CLOSE_SYSTEM_REQUEST_ID, this.iocConnection.DestinationAddress, PORT_ID, actionId);
            return this.iocConnection.CheckError(reply, "Close system failed");
        }

        /// <summary>
        /// Shows the progress of the transfer in the status bar.
        /// </summary>
        /// <param name="text">The operation in progress.</param>
        /// <param name="total">The number of steps.</param>
        /// <param name="done">The number of steps done.</param>
        protected void NotifyProgress(string text, uint total, uint done)
        {
            IAttribute label = this.systemDeviceBrick.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL);
            if (label != null)
            {
                label.ChangeFrom(this, text);
            }

            IAttribute progress = this.systemDeviceBrick.ExtraDataParametersManager.GetAttribute(PROGRESSBARVALUE_PATH);
            if (progress != null && total > 0)
            {
                progress.ChangeFrom(this, (short)(done * 100 / total));
            }
        }

        /// <summary>
        /// Reads parameters from the drive and writes the words read into their values.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="actionId">The action.</param>
        /// <returns>{ success, null }; null when the drive did not answer.</returns>
        protected object[] ReadNonConsecutiveParameters(IList<IParameter> parameters, string actionId)
        {
            object[] result = null;
            ushort[] addressList = new ushort[parameters.Count];
            for (int index = 0; index < addressList.Length; index++)
            {
                addressList[index] = (ushort)parameters[index].GetAttribute(IOC_ADDRESS_ATTRIBUTE).AsObject();
            }

            object[] reply = this.protocolsManager.ExecuteCommunicationService(NON_CONSECUTIVE_READ_REQUEST_ID, this.iocConnection.DestinationAddress, PORT_ID, actionId, addressList);
            if (reply != null)
            {
                bool success = this.iocConnection.CheckError(reply, "Read parameters failed");
                object[] values = success && reply.Length > 1 ? reply[1] as object[] : null;
                for (int index = 0; values != null && index < values.Length && index < parameters.Count; index++)
                {
                    // Item i answers the address i: { bool read, ushort value }.
                    object[] value = values[index] as object[];
                    if (value != null && value.Length == 2 && value[0] is bool && (bool)value[0])
                    {
                        parameters[index].GetAttribute(VALUE_ATTRIBUTE).ChangeFrom(this, value[1]);
                    }
                }

                result = new object[] { success, null };
            }

            return result;
        }
        #endregion
    }
}
