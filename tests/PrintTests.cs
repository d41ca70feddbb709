namespace Nano3DriveV1DeviceServices.Tests
{
    using Example;
    using Nano3DriveV1DeviceServices.DataToPrint;
    using Xunit;

    /// <summary>
    /// Tests of the parameter print mapping of the report.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Data-source entries fill every column from their own attributes; fault entries show their Value and no
        /// modified flag, Board entries no value and their Status as the flag.
        /// </summary>
        [Fact]
        public void MappingPrintsTheDataSourceAndFaultGroups()
        {
            PrintParametersDriveV1 print = new PrintParametersDriveV1(new Host().Device);

            Assert.Equal(
                new[]
                {
                    new[] { "ACC", "Acceleration", "3.0 s", "0.0 s", "999.9 s", "No" },
                    new[] { "DEC", "Deceleration", "5.0 s", "0.0 s", "999.9 s", "Yes" },
                },
                print.GetTable("MDL#DeviceParameters|GRP#ParametersListDataSources"));
            Assert.Equal(
                new[]
                {
                    new[] { "F01", "Drive overheating", "2", string.Empty, string.Empty, string.Empty },
                    new[] { "B01", "Control board", string.Empty, string.Empty, string.Empty, "Active" },
                },
                print.GetTable("MDL#DeviceParameters|GRP#FaultDataSources"));
        }
    }
}
