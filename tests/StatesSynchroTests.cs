namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Xunit;

    /// <summary>
    /// Tests of the cyclic states synchronization.
    /// </summary>
    public class StatesSynchroTests
    {
        /// <summary>
        /// The drive's registers land in the CommandPanel parameters and the service is marked started.
        /// </summary>
        [Fact]
        public void RunReadsTheCommandPanelRegisters()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive.WriteRegister(3206, 0x1000);

            object[] result = host.Device.ExecuteSynchronousDeviceService("StatesSynchro");

            Assert.Equal(new object[] { true }, result);
            Assert.Equal("4096", host.Device.ParametersManager.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#ETI|ATB#Value").AsString());
            Assert.True(host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ApplicativeStates|PRM#SynchroServiceStarted|ATB#value").AsBoolean());
        }
    }
}
