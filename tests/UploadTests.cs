namespace Nano3DriveV1DeviceServices.Tests
{
    using System.Linq;
    using DD.SysDev.Architecture;
    using Example;
    using GUILibraryInterfaces.DialogBox;
    using Nano3DriveV1DeviceServices.Properties;
    using ParametersManager.Valorizations.Model;
    using Ps3ParametersManager;
    using Xunit;

    /// <summary>
    /// Tests of the upload of the configuration from the drive.
    /// </summary>
    public class UploadTests
    {
        /// <summary>
        /// The listed file and the fault file land in the model, RSMI and TUN read the drive, the run's time is
        /// kept and the drive's system and link are closed.
        /// </summary>
        [Theory]
        [InlineData("UploadDevice")]
        [InlineData("UploadBasicDevice")]
        public void UploadReadsTheDriveFilesIntoTheModel(string serviceId)
        {
            Host host = new Host();
            host.Drive.WriteRegister(113, 7);
            host.Drive.WriteRegister(114, 9);

            Assert.Equal(new object[] { true, null }, host.Run(serviceId));

            IModel model = host.Device.ParametersManager.GetModel("DeviceParameters");
            Assert.Equal(host.Drive.Files[1], model.GetFileContent("00000001", "V1"));
            Assert.Equal(host.Drive.Files[2], model.GetFileContent("00000002", "V1"));
            Assert.Equal("7", host.Drive("CFG#RAM|PRM#RSMI|ATB#Value").AsString());
            Assert.Equal("9", host.Drive("CFG#RAM|PRM#TUN|ATB#Value").AsString());
            Assert.NotEqual(string.Empty, host.Environment("CFG#ApplicativeStates|ATB#SettingPanelStatus").AsString());
            Assert.False(host.Drive.SystemOpen);
            Assert.False(host.Link.IsConnected);
        }

        /// <summary>
        /// CGTY 10 puts Conf1's Values into RAM's UserFactoryValue; another value copies RAM's FactoryValue.
        /// </summary>
        [Theory]
        [InlineData("UploadDevice", 10, "50", "40")]
        [InlineData("UploadDevice", 3, "30", "30")]
        [InlineData("UploadBasicDevice", 10, "50", "40")]
        [InlineData("UploadBasicDevice", 3, "30", "30")]
        public void CgtySelectsTheUserFactorySource(string serviceId, ushort cgty, string acc, string dec)
        {
            Host host = new Host();
            host.Drive.WriteRegister(8003, cgty);

            host.Run(serviceId);

            Assert.Equal(acc, host.Drive("CFG#RAM|PRM#ACC|ATB#UserFactoryValue").AsString());
            Assert.Equal(dec, host.Drive("CFG#RAM|PRM#DEC|ATB#UserFactoryValue").AsString());
        }

        /// <summary>
        /// A drive file the model does not declare fails the upload, shows the danger screen, closes the drive's
        /// system and turns the consistency on again.
        /// </summary>
        [Theory]
        [InlineData("UploadDevice")]
        [InlineData("UploadBasicDevice")]
        public void UndeclaredDriveFileInterruptsTheUpload(string serviceId)
        {
            Host host = new Host();
            host.Drive.Files[3] = new byte[] { 1, 2 };

            Assert.Equal(false, host.Run(serviceId)[0]);

            Assert.Equal(new[] { "TransferInterruptionDangerScreen" }, host.Dialogs());
            Assert.False(host.Drive.SystemOpen);
            Assert.True(((Ps3ParametersManagerBrick)host.Device.ParametersManager).ConsistencyEnabled);
        }

        /// <summary>
        /// Every sub-device is unlocked after the drive; a drive left locked stops the upload and its
        /// sub-devices are not asked.
        /// </summary>
        [Theory]
        [InlineData("UploadDevice")]
        [InlineData("UploadBasicDevice")]
        public void UnlockReachesEverySubDeviceAndKeepsTheFailure(string serviceId)
        {
            Host host = new Host();
            RecordingService[] unlocks = new RecordingService[2];
            for (int index = 0; index < unlocks.Length; index++)
            {
                DeviceBrick subDevice = new DeviceBrick(host.Device.Id + ".Sub" + index, host.Kernel, host.Device);
                unlocks[index] = new RecordingService("Nano3ProtectionUnlock", subDevice, new object[] { true });
                subDevice.AddSynchronousService(unlocks[index]);
            }

            Assert.Equal(new object[] { true, null }, host.Run(serviceId));
            Assert.Equal(new[] { 1, 1 }, unlocks.Select(unlock => unlock.Calls));

            host.Drive.SetCode(1234);
            host.Functions.QueueAnswer(DialogBoxResult.Cancel, null);
            Assert.Null(host.Run(serviceId));
            Assert.Contains(Resources.ERROR_CANNOT_UNLOCK, host.Errors());
            Assert.Equal(new[] { 1, 1 }, unlocks.Select(unlock => unlock.Calls));
        }
    }
}
