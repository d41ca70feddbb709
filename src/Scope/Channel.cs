/*
 * Plain value type that groups a scope channel's three addresses with its points array.
 */
namespace Nano3DriveV1DeviceServices.Scope
{
    /// <summary>
    /// Scope channel description.
    /// </summary>
    public struct Channel
    {
        public uint LogicalAddress;
        public ushort ModbusAddress;
        public uint PhysicalAddress;
        public int[] Points;
    }
}
