using System.Collections.Generic;
using System.Globalization;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// Compares the firmware version of the connected drive with the one the project is made for,
    /// and records the compatibility mode that the transfer services test.
    /// </summary>
    public class CompatibilityMonitoring
    {
        #region Constants and fields
        /// <summary>
        /// The communication service that reads the identification object.
        /// </summary>
        private const string _ReadIdentificationServiceId = "ReadIdentificationObject";

        /// <summary>
        /// The action of the exchange.
        /// </summary>
        private const string _ActionId = "CompatibilityCheck";

        /// <summary>
        /// The address of the drive on its link.
        /// </summary>
        private const byte _DestinationAddress = 1;

        /// <summary>
        /// Port id.
        /// </summary>
        private const byte _PortId = 0;

        /// <summary>
        /// The identification object that holds the firmware version.
        /// </summary>
        private const byte _IdentificationObjectAddress = 0x80;

        /// <summary>
        /// One object is read.
        /// </summary>
        private const byte _NbObject = 1;

        /// <summary>
        /// The index of the word that holds the firmware version.
        /// </summary>
        private const int _VersionWordIndex = 2;

        /// <summary>
        /// The firmware version the project is made for, in the system device's Topology model.
        /// </summary>
        private const string _FirmwarePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Firmware Version";

        /// <summary>
        /// True while the versions differ, in the Environment model.
        /// </summary>
        private const string _DowngradedComPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";

        /// <summary>
        /// The downgraded mode, in the Environment model.
        /// </summary>
        private const string _DowngradedModePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";

        /// <summary>
        /// The compatibility mode, in the Environment model.
        /// </summary>
        private const string _CompatibilityModePath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";

        /// <summary>
        /// Downgraded mode while the versions are equal.
        /// </summary>
        private const string _NoneMode = "NONE";

        /// <summary>
        /// Compatibility mode while the versions are equal.
        /// </summary>
        private const string _NutralMode = "NUTRAL";

        /// <summary>
        /// The drive has a newer minor version of the same major version.
        /// </summary>
        private const string _DriveSupMode = "DRIVE_SUP";

        /// <summary>
        /// The drive has a newer major version.
        /// </summary>
        private const string _DriveInconsistentMode = "DRIVE_INCONSISTENT";

        /// <summary>
        /// The drive has an older version.
        /// </summary>
        private const string _DeviceInconsistentMode = "DEVICE_INCONSISTENT";

        /// <summary>
        /// The dialog box that tells the user about the incompatibility.
        /// </summary>
        private const string _FirmwareIncompatibilityDialogBoxId = "FirmwareIncompatibilityDialogBox";

        /// <summary>
        /// The drive.
        /// </summary>
        private readonly DeviceBrick drive;

        /// <summary>
        /// The system device, root of the drive.
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// The mode for which the dialog box was last shown.
        /// </summary>
        private string shownMode = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CompatibilityMonitoring class.
        /// </summary>
        /// <param name="drive">The drive.</param>
        public CompatibilityMonitoring(DeviceBrick drive)
        {
            this.drive = drive;
            IDeviceBrick root = drive;
            while (root.ParentDevice != null && root.ParentDevice != root)
            {
                root = root.ParentDevice;
            }

            this.systemDevice = root;
            this.InconsistentMode = string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the id of the service that monitors the compatibility.
        /// </summary>
        public string ServiceID { get; set; }

        /// <summary>
        /// Gets the incompatibility found by the last check: "" when the versions are equal or
        /// no check succeeded, else DRIVE_SUP, DRIVE_INCONSISTENT or DEVICE_INCONSISTENT.
        /// </summary>
        public string InconsistentMode { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the firmware version of the drive, compares it with the project's and writes the
        /// compatibility attributes. A failed read changes nothing.
        /// </summary>
        public void LaunchCompatibilityCheck()
        {
            IAttribute projectVersionAttribute = this.systemDevice.ParametersManager.GetAttribute(_FirmwarePath);
            string projectVersionText = projectVersionAttribute == null ? null : projectVersionAttribute.AsString();
            int projectVersion = ParseVersion(projectVersionText);
            int driveVersion = this.ReadDriveVersion();
            if (driveVersion >= 0 && projectVersion >= 0)
            {
                string mode;
                if (FormatVersion(driveVersion) == projectVersionText)
                {
                    mode = string.Empty;
                }
                else if ((driveVersion >> 4) == (projectVersion >> 4) && driveVersion > projectVersion)
                {
                    mode = _DriveSupMode;
                }
                else if ((driveVersion >> 4) > (projectVersion >> 4))
                {
                    mode = _DriveInconsistentMode;
                }
                else
                {
                    mode = _DeviceInconsistentMode;
                }

                IParametersManagerPort environment = this.systemDevice.ExtraDataParametersManager;
                environment.GetAttribute(_DowngradedComPath).ChangeFrom(this, mode.Length != 0);
                environment.GetAttribute(_DowngradedModePath).ChangeFrom(this, mode.Length != 0 ? mode : _NoneMode);
                environment.GetAttribute(_CompatibilityModePath).ChangeFrom(this, mode.Length != 0 ? mode : _NutralMode);
                this.InconsistentMode = mode;
            }
        }

        /// <summary>
        /// Tells the user, once per mode found, that the firmware of the drive is not the one the
        /// project is made for.
        /// </summary>
        public void ShowQuestionBox()
        {
            string message = string.Empty;
            switch (this.InconsistentMode)
            {
                case _DriveSupMode:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DRIVE_SUPERIOR;
                    break;
                case _DriveInconsistentMode:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DRIVE_INCONST;
                    break;
                case _DeviceInconsistentMode:
                    message = Properties.Resources.FWC_STMT_UPLOAD_DEVICE_INCONST;
                    break;
                default:
                    break;
            }

            if (message.Length != 0 && this.shownMode != this.InconsistentMode)
            {
                IList<FunctionsManagerBrick> functionsManagerBricks = this.drive.Kernel.ElementsProvider.GetElements<FunctionsManagerBrick>();
                if (functionsManagerBricks.Count > 0)
                {
                    this.shownMode = this.InconsistentMode;
                    functionsManagerBricks[0].DisplayComplexDialogBox(_FirmwareIncompatibilityDialogBoxId, message);
                }
            }
        }

        /// <summary>
        /// Reads the firmware version of the drive on its own connection.
        /// </summary>
        /// <returns>The high byte of the version word (major nibble, minor nibble), -1 on failure.</returns>
        private int ReadDriveVersion()
        {
            int version = -1;
            IProtocolsManagerPort protocolsManager = this.drive.ProtocolsManager;
            object[] connectResult = protocolsManager.Connect();
            if (connectResult != null && connectResult.Length > 0 && connectResult[0] is bool && (bool)connectResult[0])
            {
                object[] reply;
                try
                {
                    reply = protocolsManager.ExecuteCommunicationService(_ReadIdentificationServiceId, _DestinationAddress, _PortId, _ActionId, _IdentificationObjectAddress, _NbObject);
                }
                finally
                {
                    protocolsManager.Disconnect();
                }

                object[] identification = null;
                if (reply != null && reply.Length == 2 && reply[0] is bool && (bool)reply[0])
                {
                    identification = reply[1] as object[];
                }

                byte[] data = identification != null && identification.Length > 1 ? identification[1] as byte[] : null;
                if (data != null && data.Length >= (_VersionWordIndex + 1) * 2)
                {
                    version = data[_VersionWordIndex * 2];
                }
            }

            return version;
        }

        /// <summary>
        /// Formats a version as the transfer services do: 0x12 gives "V1.2IEXX".
        /// </summary>
        /// <param name="version">Major nibble, minor nibble.</param>
        /// <returns>The version text.</returns>
        private static string FormatVersion(int version)
        {
            return "V" + (version >> 4).ToString("X", CultureInfo.InvariantCulture) + "." + (version & 0x0F).ToString("X", CultureInfo.InvariantCulture) + "IEXX";
        }

        /// <summary>
        /// Reads the major and minor digits of a version text such as "V1.2IEXX".
        /// </summary>
        /// <param name="text">The version text.</param>
        /// <returns>Major nibble, minor nibble; -1 when the text is not a version.</returns>
        private static int ParseVersion(string text)
        {
            int version = -1;
            int major;
            int minor;
            if (text != null && text.Length >= 4 && text[0] == 'V' && text[2] == '.'
                && int.TryParse(text.Substring(1, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out major)
                && int.TryParse(text.Substring(3, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out minor))
            {
                version = (major << 4) | minor;
            }

            return version;
        }
        #endregion
    }
}
