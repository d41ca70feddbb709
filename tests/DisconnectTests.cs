namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Nano3DriveV1DeviceServices.Connect;
    using Xunit;

    /// <summary>
    /// Tests of the disconnect sequence and of the synchronization suspend flag.
    /// </summary>
    public class DisconnectTests
    {
        /// <summary>
        /// The disconnect relocks the sub-device that offers the relock, clears the forcing and the motor states,
        /// ends at status 0 and closes the link.
        /// </summary>
        [Fact]
        public void AfterConnectedModeClearsTheStatesAndClosesTheLink()
        {
            Host host = new Host();
            RecordingService relock = new RecordingService("Nano3ProtectionRelock", host.Device, null);
            host.Device.AddSynchronousService(relock);
            host.Link.Connect();
            host.Environment("CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state").Set("True");
            host.Environment("CFG#DeviceStates|PRM#MotorRunning|ATB#value").Set("True");
            host.Environment("CFG#DeviceStates|PRM#CurrentInjection|ATB#value").Set("True");

            Assert.Empty(host.Run("AfterConnectedMode"));

            Assert.Equal(1, relock.Calls);

            Assert.False(host.Environment("CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state").AsBoolean());
            Assert.False(host.Environment("CFG#DeviceStates|PRM#MotorRunning|ATB#value").AsBoolean());
            Assert.False(host.Environment("CFG#DeviceStates|PRM#CurrentInjection|ATB#value").AsBoolean());
            Assert.Equal("0", host.Environment("CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value").AsString());
            Assert.False(host.Link.IsConnected);
        }

        /// <summary>
        /// Stop sets the suspend flag, Start clears it.
        /// </summary>
        [Fact]
        public void StopAndStartSetTheSuspendFlag()
        {
            Host host = new Host();
            StopAndGoParameterSynchro synchro = new StopAndGoParameterSynchro(host.Device);
            const string Suspend = "CFG#FCSStates|PRM#suspendDuringFCS|ATB#value";

            synchro.Stop();
            Assert.True(host.Environment(Suspend).AsBoolean());
            synchro.Start();
            Assert.False(host.Environment(Suspend).AsBoolean());
        }
    }
}
