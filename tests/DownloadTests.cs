namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Nano3DriveV1DeviceServices.Properties;
    using Xunit;

    /// <summary>
    /// Tests of the download of the configuration to the drive.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// The communication mode settings of the Environment model.
        /// </summary>
        private const string CommunicationMode = "CFG#CommunicationMode|PRM#";

        /// <summary>
        /// The listed file gets the model's content, CMI is saved, the drive keeps its code and the status bar is cleared.
        /// </summary>
        [Theory]
        [InlineData("DownloadDevice")]
        [InlineData("DownloadBasicDevice")]
        public void DownloadWritesTheModelFilesIntoTheDrive(string serviceId)
        {
            Host host = new Host();
            host.Drive.Code = 1234;

            Assert.Equal(new object[] { true, null }, host.Run(serviceId));

            Assert.Equal(host.Device.ParametersManager.GetModel("DeviceParameters").GetFileContent("00000001", "V1"), host.Drive.Files[1]);
            Assert.Equal(2, host.Drive.ReadRegister(104));
            Assert.Equal(1234, host.Drive.Code);
            Assert.False(host.Drive.SystemOpen);
            Assert.False(host.Link.IsConnected);
            Assert.Equal("0", host.Environment("CFG#DTMStatusBar|PRM#ProgressAction_Area|ATB#progressBar.Value").AsString());
            Assert.Equal(string.Empty, host.Environment("CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text").AsString());
            Assert.Equal(string.Empty, host.Environment("CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text").AsString());
        }

        /// <summary>
        /// A listed file that the model does not hold fails the download, shows the danger screen and closes the drive's system.
        /// </summary>
        [Theory]
        [InlineData("DownloadDevice")]
        [InlineData("DownloadBasicDevice")]
        public void MissingModelFileInterruptsTheDownload(string serviceId)
        {
            Host host = new Host();
            host.Drive.Files[3] = new byte[] { 1, 2 };

            Assert.Equal(false, host.Run(serviceId)[0]);

            Assert.Equal(new[] { "TransferInterruptionDangerScreen" }, host.Dialogs());
            Assert.False(host.Drive.SystemOpen);
        }

        /// <summary>
        /// A downgraded link whose firmware is inconsistent shows the mode's incompatibility message and transfers nothing.
        /// </summary>
        [Theory]
        [InlineData("DownloadDevice", "DRIVE_INCONSISTENT", "FWC_STMT_DOWNLOAD_DRIVE_INCONST")]
        [InlineData("DownloadDevice", "DEVICE_INCONSISTENT", "FWC_STMT_DOWNLOAD_DEVICE_INCONST")]
        [InlineData("DownloadBasicDevice", "DRIVE_INCONSISTENT", "FWC_STMT_DOWNLOAD_DRIVE_INCONST")]
        [InlineData("DownloadBasicDevice", "DEVICE_INCONSISTENT", "FWC_STMT_DOWNLOAD_DEVICE_INCONST")]
        public void InconsistentModeRefusesTheDownload(string serviceId, string mode, string message)
        {
            Host host = new Host();
            byte[] driveFile = host.Drive.Files[1];
            host.Environment(CommunicationMode + "DowngradedCom|ATB#value").Set("True");
            host.Environment(CommunicationMode + "CompatibilityMode|ATB#value").Set(mode);

            Assert.Equal(false, host.Run(serviceId)[0]);

            Assert.Equal(new[] { "FirmwareIncompatibilityDialogBox" }, host.Dialogs());
            Assert.Equal(new object[] { Resources.ResourceManager.GetString(message) }, host.Functions.Shown[0].Value);
            Assert.Equal(driveFile, host.Drive.Files[1]);
            Assert.False(host.Link.IsConnected);
        }
    }
}
