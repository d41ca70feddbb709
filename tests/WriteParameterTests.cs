namespace Nano3DriveV1DeviceServices.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using Example;
    using Nano3DriveV1DeviceServices.Connect;
    using ParametersManager.Valorizations.Model;
    using ParametersManager.Valorizations.Parameters;
    using Xunit;

    /// <summary>
    /// Tests of the synchronized parameter write and of the parameter refresh groups.
    /// </summary>
    public class WriteParameterTests
    {
        /// <summary>
        /// The Synchronized state of the Environment model.
        /// </summary>
        private const string Synchronized = "CFG#ApplicativeStates|PRM#Synchronized|ATB#value";

        /// <summary>
        /// Synchronized, the value reaches the drive's register and is saved to EEPROM; once no longer
        /// synchronized, the next write answers a failure.
        /// </summary>
        [Fact]
        public void WriteSendsTheValueAndSavesIt()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Environment(Synchronized).Set("YES");
            host.Drive("CFG#RAM|PRM#ACC|ATB#Value").Set("77");

            Assert.Equal(new object[] { true, null }, host.Run("WriteSynchronizedParameter", this.Parameter(host, "CFG#RAM|PRM#ACC")));

            Assert.Equal(77, host.Drive.ReadRegister(120));
            Assert.Equal(2, host.Drive.ReadRegister(104));
            host.Environment(Synchronized).Set("NO");
            Assert.Equal(new object[] { false, null }, host.Run("WriteSynchronizedParameter", this.Parameter(host, "CFG#RAM|PRM#ACC")));
        }

        /// <summary>
        /// Nothing is written while not synchronized, nor offline; a parameter without address answers true.
        /// </summary>
        [Fact]
        public void WriteSendsNothingUnlessSynchronizedOnlineAndAddressed()
        {
            Host host = new Host();
            host.Link.Connect();
            host.Drive("CFG#RAM|PRM#ACC|ATB#Value").Set("77");
            IParameter acc = this.Parameter(host, "CFG#RAM|PRM#ACC");

            Assert.Equal(new object[] { false, null }, host.Run("WriteSynchronizedParameter", acc));
            host.Environment(Synchronized).Set("YES");
            Assert.Equal(new object[] { true, null }, host.Run("WriteSynchronizedParameter", this.Parameter(host, "CFG#Conf1|PRM#ACC")));
            host.Drive.Online = false;
            Assert.Equal(new object[] { false, null }, host.Run("WriteSynchronizedParameter", acc));

            Assert.Empty(host.Drive.Registers);
        }

        /// <summary>
        /// The read group reads the words into the values in address order, keeps 24 parameters, removes and clears.
        /// </summary>
        [Fact]
        public void ReadGroupReadsTheValuesAndKeeps24Parameters()
        {
            Host host = new Host();
            host.Link.Connect();
            IList<IParameter> parameters = this.AllParameters(host);
            UpdateReadGroup group = new UpdateReadGroup(host.Link, host.Device);
            for (int index = 0; index < 24; index++)
            {
                host.Drive.WriteRegister((ushort)(500 - index), (ushort)(index + 1));
                Assert.True(group.AddOneParam(parameters[index], (ushort)(500 - index)));
            }

            Assert.False(group.AddOneParam(parameters[24], 600));
            Assert.Equal(RefreshResult.Success, group.PerformOnUpdateStep());
            Assert.Equal("1", parameters[0].GetAttribute("Value").AsString());
            Assert.Equal("22", parameters[21].GetAttribute("Value").AsString());

            Assert.True(group.RemoveOneParam(parameters[0]));
            Assert.False(group.RemoveOneParam(parameters[0]));
            Assert.True(group.AddOneParam(parameters[24], 600));
            group.ClearAllParams();
            host.Link.Disconnect();
            Assert.Equal(RefreshResult.Success, group.PerformOnUpdateStep());
        }

        /// <summary>
        /// The raw group keeps the words read without touching the values; no reply gives TimeOut.
        /// </summary>
        [Fact]
        public void RawGroupKeepsTheWordsAndTimesOut()
        {
            Host host = new Host();
            host.Link.Connect();
            IParameter rsmi = this.Parameter(host, "CFG#RAM|PRM#RSMI");
            IParameter tun = this.Parameter(host, "CFG#RAM|PRM#TUN");
            UpdateReadRawGroup group = new UpdateReadRawGroup(host.Link, host.Device);
            host.Drive.WriteRegister(114, 12);
            host.Drive.WriteRegister(113, 11);
            group.AddOneParam(tun, 114);
            group.AddOneParam(rsmi, 113);

            Assert.Equal(RefreshResult.Success, group.PerformOnUpdateStep());
            Assert.Equal(11, group.RawParametersValuesDic[rsmi]);
            Assert.Equal(12, group.RawParametersValuesDic[tun]);
            Assert.Equal("0", rsmi.GetAttribute("Value").AsString());

            host.Link.Disconnect();
            Assert.Equal(RefreshResult.TimeOut, group.PerformOnUpdateStep());
            Assert.True(group.RemoveOneParam(tun));
            Assert.False(group.RawParametersValuesDic.ContainsKey(tun));
        }

        /// <summary>
        /// A parameter of the drive's model.
        /// </summary>
        private IParameter Parameter(Host host, string path)
        {
            return (IParameter)host.Device.ParametersManager.GetElement("MDL#DeviceParameters|" + path);
        }

        /// <summary>
        /// Every parameter that the configurations and the report groups of the drive's model hold.
        /// </summary>
        private IList<IParameter> AllParameters(Host host)
        {
            IModel model = host.Device.ParametersManager.GetModel("DeviceParameters");
            return new[] { "RAM", "Conf0", "Conf1" }.SelectMany(id => model.GetConfiguration(id).GetParameters())
                .Concat(new[] { "ParametersListDataSources", "FaultDataSources" }.SelectMany(id => model.GetGroup(id).GetParameters())).ToList();
        }
    }
}
