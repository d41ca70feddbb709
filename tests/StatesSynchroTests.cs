namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Xunit;

    /// <summary>
    /// Tests of the cyclic states synchronization and its firmware compatibility check.
    /// </summary>
    public class StatesSynchroTests
    {
        /// <summary>
        /// The communication mode of the Environment model.
        /// </summary>
        private const string CommunicationMode = "CFG#CommunicationMode|PRM#";

        /// <summary>
        /// The drive's registers land in the CommandPanel parameters and the service is marked started.
        /// </summary>
        [Fact]
        public void RunReadsTheCommandPanelRegisters()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.WriteRegister(100, 4);
            host.Drive.WriteRegister(3206, 5);
            host.Drive.WriteRegister(102, 6);
            host.Drive.WriteRegister(103, 7);

            Assert.Equal(new object[] { true }, host.Run("StatesSynchro"));

            Assert.Equal("4", host.Drive("CFG#RAM|PRM#ETA|ATB#Value").AsString());
            Assert.Equal("5", host.Drive("CFG#RAM|PRM#ETI|ATB#Value").AsString());
            Assert.Equal("6", host.Drive("CFG#RAM|PRM#HMIS|ATB#Value").AsString());
            Assert.Equal("7", host.Drive("CFG#RAM|PRM#LFT|ATB#Value").AsString());
            Assert.True(host.Environment("CFG#ApplicativeStates|PRM#SynchroServiceStarted|ATB#value").AsBoolean());
            Assert.True(host.Environment("CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state").AsBoolean());
        }

        /// <summary>
        /// Each status bit lands on its state alone, ready for gating inverted.
        /// </summary>
        [Fact]
        public void StatusBitsLandOnTheirStates()
        {
            string[] states = { "MemoInProgress", "HighPowerSupply", null, "CurrentInjection", null, null, null, "DeviceControledByAnotherPS3", "DeviceControledByPS3", "LocalModeForced", "ReadyForGatingRequest", "NotReadyForGatingRequest_DisableVolta", "NotReadyForGatingRequest_DCStop", "NotReadyForGatingRequest_FastStop", null, "NotReadyForGatingRequest_PowerRemoval" };
            for (int bit = 0; bit < states.Length; bit++)
            {
                Host host = new Host();
                host.Link.Connect();
                host.Drive.StatusBits = 1u << bit;

                host.Run("StatesSynchro");

                for (int other = 0; other < states.Length; other++)
                {
                    if (states[other] != null)
                    {
                        bool expected = (other == bit) != (states[other] == "ReadyForGatingRequest");
                        Assert.True(expected == host.Environment("CFG#DeviceStates|PRM#" + states[other] + "|ATB#value").AsBoolean(), states[other] + " for bit " + bit);
                    }
                }
            }
        }

        /// <summary>
        /// The motor running and forward states follow the run and reverse bits of the command the drive received.
        /// </summary>
        [Fact]
        public void MotorStatesFollowTheCommand()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.LastCommand = 0x0005;

            host.Run("StatesSynchro");

            Assert.True(host.Environment("CFG#DeviceStates|PRM#MotorRunning|ATB#value").AsBoolean());
            Assert.False(host.Environment("CFG#DeviceStates|PRM#RunningForward|ATB#value").AsBoolean());
        }

        /// <summary>
        /// The fault bits give InFault and FaultDetails; the fault shown follows the InFault of the cycle before.
        /// </summary>
        [Fact]
        public void FaultBitsAndFaultDisplay()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.StatusBits = 0x0060;
            const string CurrentFault = "CFG#FaultDetection|PRM#CurrentFault|ATB#value";

            host.Run("StatesSynchro");
            Assert.True(host.Environment("CFG#DeviceStates|PRM#InFault|ATB#value").AsBoolean());
            Assert.True(host.Environment("CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value").AsBoolean());
            Assert.Equal("3", host.Environment("CFG#DeviceStates|PRM#FaultDetails|ATB#value").AsString());
            Assert.Equal("No fault", host.Environment(CurrentFault).AsString());

            host.Run("StatesSynchro");
            Assert.Equal("Overheating", host.Environment(CurrentFault).AsString());

            host.Drive.StatusBits = 0;
            host.Run("StatesSynchro");
            host.Run("StatesSynchro");
            Assert.Equal("No fault", host.Environment(CurrentFault).AsString());
        }

        /// <summary>
        /// Reverse is allowed when RRS is assigned and RIN is not 1, and cleared once RRS is unassigned.
        /// </summary>
        [Theory]
        [InlineData("0", "0", false)]
        [InlineData("2", "1", false)]
        [InlineData("2", "0", true)]
        public void ReverseAllowedFollowsRrsAndRin(string rrs, string rin, bool expected)
        {
            Host host = new Host();
            host.Drive("CFG#RAM|PRM#RRS|ATB#Value").Set(rrs);
            host.Drive("CFG#RAM|PRM#RIN|ATB#Value").Set(rin);

            host.Run("StatesSynchro");

            Assert.Equal(expected, host.Environment("CFG#CommandStates|PRM#Command.ReverseAllowed|ATB#command.state").AsBoolean());
            host.Drive("CFG#RAM|PRM#RRS|ATB#Value").Set("0");
            host.Run("StatesSynchro");
            Assert.False(host.Environment("CFG#CommandStates|PRM#Command.ReverseAllowed|ATB#command.state").AsBoolean());
        }

        /// <summary>
        /// The drive's firmware against the model's "V1.2IEXX" decides the compatibility mode and the dialog.
        /// </summary>
        [Theory]
        [InlineData(0x1200, "NUTRAL")]
        [InlineData(0x1300, "DRIVE_SUP")]
        [InlineData(0x2200, "DRIVE_INCONSISTENT")]
        [InlineData(0x1100, "DEVICE_INCONSISTENT")]
        public void FirmwareDecidesTheCompatibilityMode(int firmware, string mode)
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.FirmwareWord = (ushort)firmware;

            host.Run("StatesSynchro");

            bool downgraded = mode != "NUTRAL";
            Assert.Equal(downgraded, host.Environment(CommunicationMode + "DowngradedCom|ATB#value").AsBoolean());
            Assert.Equal(mode, host.Environment(CommunicationMode + "CompatibilityMode|ATB#value").AsString());
            Assert.Equal(downgraded ? mode : "NONE", host.Environment(CommunicationMode + "DowngradedMode|ATB#value").AsString());
            Assert.Equal(downgraded ? new[] { "FirmwareIncompatibilityDialogBox" } : new string[0], host.Dialogs());
        }

        /// <summary>
        /// Offline the run ends and the states keep their values.
        /// </summary>
        [Fact]
        public void OfflineRunKeepsTheStates()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.WriteRegister(100, 4);
            host.Run("StatesSynchro");
            host.Drive.Online = false;
            host.Drive.WriteRegister(100, 8);

            host.Run("StatesSynchro");

            Assert.Equal("4", host.Drive("CFG#RAM|PRM#ETA|ATB#Value").AsString());
        }
    }
}
