namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using GUILibraryInterfaces.DialogBox;
    using Nano3DriveV1DeviceServices.Properties;
    using Nano3Protection;
    using Xunit;

    /// <summary>
    /// Tests of the protection unlock.
    /// </summary>
    public class ProtectionUnlockTests
    {
        /// <summary>
        /// A locked drive: the dialog asks again after an invalid and a wrong code, the right one unlocks it,
        /// COD takes the code and oldCOD what the drive reported before; the link and its lock are released.
        /// </summary>
        [Fact]
        public void UnlockAsksUntilTheDriveTakesTheCode()
        {
            Host host = new Host();
            host.Drive.SetCode(1234);
            host.Functions.QueueAnswer(DialogBoxResult.OK, "1");
            host.Functions.QueueAnswer(DialogBoxResult.OK, "4321");
            host.Functions.QueueAnswer(DialogBoxResult.OK, "1234");

            Assert.Equal(new object[] { true }, host.Run("Nano3ProtectionUnlock"));

            Assert.Equal(new[] { "UnlockProtectionServiceId", "UnlockProtectionServiceId", "UnlockProtectionServiceId" }, host.Dialogs());
            Assert.Equal(string.Empty, host.Functions.Shown[0].Value[0]);
            Assert.Equal(Resources.pswValueNotValidError, host.Functions.Shown[1].Value[0]);
            Assert.Equal(Resources.pswValueNotValidError, host.Functions.Shown[2].Value[0]);
            Assert.False(host.Drive.Locked);
            Assert.Equal("1234", host.Drive("CFG#RAM|PRM#COD|ATB#Value").AsString());
            Assert.Equal("1", host.Environment("CFG#ProtectionStates|PRM#oldCOD|ATB#value").AsString());
            Assert.False(host.Link.IsConnected);
            Assert.True(host.Link.LockProtocol());
        }

        /// <summary>
        /// Cancel ends the prompt: the answer is false and the drive stays locked.
        /// </summary>
        [Fact]
        public void CancelLeavesTheDriveLocked()
        {
            Host host = new Host();
            host.Drive.SetCode(1234);
            host.Functions.QueueAnswer(DialogBoxResult.Cancel, null);

            Assert.Equal(new object[] { false }, host.Run("Nano3ProtectionUnlock"));

            Assert.Single(host.Dialogs());
            Assert.True(host.Drive.Locked);
            Assert.Equal("1", host.Drive("CFG#RAM|PRM#COD|ATB#Value").AsString());
        }

        /// <summary>
        /// A code is 1 to 4 digits worth more than 1; leading zeros are allowed.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("12345", false)]
        [InlineData("12a", false)]
        [InlineData("1", false)]
        [InlineData("0002", true)]
        [InlineData("9999", true)]
        public void IsValidPasswordRules(string password, bool valid)
        {
            Assert.Equal(valid, Nano3ProtectionUnlock.IsValidPassword(password));
        }
    }
}
