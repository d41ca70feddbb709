namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Nano3DriveV1DeviceServices.Commands;
    using Xunit;

    /// <summary>
    /// Tests of the command panel: the run command, the background command sending and the tool's rules.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// The command word of the panel.
        /// </summary>
        private const string CommandWord = "CFG#ATVCommandState|PRM#Command_Word|ATB#command.value";

        /// <summary>
        /// The run command sets the run bit only while the panel is connected.
        /// </summary>
        [Fact]
        public void RunCommandSetsTheRunBitOnlyWhileConnected()
        {
            Host host = new Host();
            host.Environment(CommandWord).Set("4");

            Assert.Equal(new object[] { false }, host.Run("RunCommandService"));
            Assert.Equal("4", host.Environment(CommandWord).AsString());

            host.Environment("CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state").Set("True");
            Assert.Equal(new object[] { true }, host.Run("RunCommandService"));
            Assert.Equal("5", host.Environment(CommandWord).AsString());
        }

        /// <summary>
        /// With a lock id the command, speed and lock id reach the drive, the reset bit once; the drive then runs at that speed.
        /// </summary>
        [Fact]
        public void BackgroundServiceSendsTheCommandAndClearsTheResetBit()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Environment("CFG#ATVCommandState|PRM#Command_LockId|ATB#command.value").Set("7");
            host.Environment("CFG#ATVCommandState|PRM#Command_Value|ATB#command.value").Set("500");
            host.Environment(CommandWord).Set("3");

            Assert.Equal(new object[] { true }, host.Run("CommandBackgroundService"));

            Assert.Equal(3, host.Drive.LastCommand);
            Assert.Equal(500, host.Drive.LastSpeed);
            Assert.Equal(7, host.Drive.LastLockId);
            Assert.Equal("1", host.Environment(CommandWord).AsString());
            host.Run("StatesSynchro");
            Assert.Equal("500", host.Environment("CFG#DeviceStates|PRM#Velocity|ATB#value").AsString());
            Assert.True(host.Environment("CFG#DeviceStates|PRM#MotorRunning|ATB#value").AsBoolean());
        }

        /// <summary>
        /// Without a lock id nothing is sent; a drive that does not answer makes the run fail.
        /// </summary>
        [Fact]
        public void BackgroundServiceSendsNothingWithoutLockIdAndFailsOffline()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Environment(CommandWord).Set("1");

            Assert.Equal(new object[] { true }, host.Run("CommandBackgroundService"));
            Assert.Equal(0, host.Drive.LastCommand);

            host.Environment("CFG#ATVCommandState|PRM#Command_LockId|ATB#command.value").Set("7");
            host.Drive.Online = false;
            Assert.Equal(new object[] { false }, host.Run("CommandBackgroundService"));
        }

        /// <summary>
        /// The run, forward and reset bits change alone.
        /// </summary>
        [Fact]
        public void CommandBitsChangeAlone()
        {
            CommandNano3ServiceTool tool = new CommandNano3ServiceTool();

            Assert.Equal(0x0007, tool.SetIocCommandRunState(0x0006, true));
            Assert.Equal(0x0006, tool.SetIocCommandRunState(0x0007, false));
            Assert.Equal(0x0001, tool.SetIocCommandForwardState(0x0005, true));
            Assert.Equal(0x0005, tool.SetIocCommandForwardState(0x0001, false));
            Assert.Equal(0x0003, tool.SetIocCommandResetState(0x0001, true));
            Assert.Equal(0x0001, tool.SetIocCommandResetState(0x0003, false));
            Assert.True(tool.HasCommandResetState(0x0003));
            Assert.False(tool.HasCommandResetState(0x0005));
        }

        /// <summary>
        /// The lock id is held while it is not 0.
        /// </summary>
        [Fact]
        public void LockIdIsHeldUntilRemoved()
        {
            Host host = new Host();
            CommandNano3ServiceTool tool = new CommandNano3ServiceTool();

            Assert.False(tool.HasLockId(host.SystemDevice));
            tool.SetLockId(host.SystemDevice, 9);
            Assert.True(tool.HasLockId(host.SystemDevice));
            Assert.Equal(9, tool.GetIocLockId(host.SystemDevice));
            tool.RemoveLockId(host.SystemDevice);
            Assert.False(tool.HasLockId(host.SystemDevice));
        }

        /// <summary>
        /// A reply that is missing, of another length, failed or of a bad type is a failure; a bad type is reported.
        /// </summary>
        [Fact]
        public void CommunicationResultFailsOnABadReply()
        {
            Host host = new Host();
            CommandNano3ServiceTool tool = new CommandNano3ServiceTool();

            Assert.True(tool.CheckCommunicationServiceResult(host.Kernel, new object[] { true, null }));
            Assert.False(tool.CheckCommunicationServiceResult(host.Kernel, null));
            Assert.False(tool.CheckCommunicationServiceResult(host.Kernel, new object[] { true }));
            Assert.False(tool.CheckCommunicationServiceResult(host.Kernel, new object[] { false, null }));
            Assert.Empty(host.Errors());
            Assert.False(tool.CheckCommunicationServiceResult(host.Kernel, new object[] { "yes", null }));
            Assert.Single(host.Errors());
        }
    }
}
