using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// Removes the protection code (COD) of the drive for a transfer and applies it again after,
    /// over a link the caller has opened.
    /// </summary>
    public class NanoProtectiOfflineManager
    {
        #region Constants and fields
        /// <summary>
        /// The path of the address of the COD parameter.
        /// </summary>
        private const string _CODAddressPath = "MDL#DeviceParameters|CFG#RAM|PRM#COD|ATB#mbAddress";

        /// <summary>
        /// The communication service that reads objects of the drive.
        /// </summary>
        private const string _ReadObjectCommunicationServiceId = "IocReadObject";

        /// <summary>
        /// The communication service that writes objects of the drive.
        /// </summary>
        private const string _WriteObjectCommunicationServiceId = "IocWriteObject";

        /// <summary>
        /// The action of the exchanges.
        /// </summary>
        private const string ACTION_ID = "ProtectionOffline";

        /// <summary>
        /// One object, COD, is read or written.
        /// </summary>
        private const byte _NbObject = 1;

        /// <summary>
        /// COD is 2 bytes.
        /// </summary>
        private const byte _TotalObjectsSize = 2;

        /// <summary>
        /// The address of the drive on its link.
        /// </summary>
        private const byte _DestinationAddress = 1;

        /// <summary>
        /// Port id.
        /// </summary>
        private const byte _PortId = 0;

        /// <summary>
        /// COD value of a drive without protection code.
        /// </summary>
        private const ushort _NoCode = 0;

        /// <summary>
        /// COD value of a drive locked by a code that it does not tell.
        /// </summary>
        private const ushort _LockedCode = 1;

        /// <summary>
        /// The drive.
        /// </summary>
        private readonly DeviceBrick device;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the NanoProtectiOfflineManager class.
        /// </summary>
        /// <param name="device">The drive.</param>
        public NanoProtectiOfflineManager(DeviceBrick device)
        {
            this.device = device;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes the protection code of the drive.
        /// </summary>
        /// <returns>
        /// { success, (ushort) code the drive had }: { true, 0 } when it had none, { false, 1 } when
        /// it is locked, { false, null } when the code could not be read.
        /// </returns>
        public object[] ReverseDeviceProtection()
        {
            object[] result = new object[] { false, null };
            IAttribute codAddress = this.device.ParametersManager.GetAttribute(_CODAddressPath);
            if (codAddress != null)
            {
                uint address = (ushort)codAddress.AsObject();
                object[] reply = this.device.ProtocolsManager.ExecuteCommunicationService(
                    _ReadObjectCommunicationServiceId,
                    address,
                    _NbObject,
                    _TotalObjectsSize,
                    _DestinationAddress,
                    _PortId,
                    ACTION_ID);

                byte[] data = null;
                if (reply != null && reply.Length == 2 && reply[0] is bool && (bool)reply[0])
                {
                    data = reply[1] as byte[];
                }

                if (data != null && data.Length >= _TotalObjectsSize)
                {
                    // Big-endian: { 0x12, 0x34 } is the code 0x1234.
                    ushort code = (ushort)((data[0] << 8) | data[1]);
                    bool success;
                    if (code == _NoCode)
                    {
                        success = true;
                    }
                    else if (code == _LockedCode)
                    {
                        success = false;
                    }
                    else
                    {
                        success = this.WriteCode(address, _NoCode);
                    }

                    result = new object[] { success, code };
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a protection code back into the drive.
        /// </summary>
        /// <param name="code">The code, as ReverseDeviceProtection returned it.</param>
        /// <returns>True when the drive accepted the write.</returns>
        public bool ApplicationProtection(ushort code)
        {
            bool success = false;
            IAttribute codAddress = this.device.ParametersManager.GetAttribute(_CODAddressPath);
            if (codAddress != null)
            {
                success = this.WriteCode((ushort)codAddress.AsObject(), code);
            }

            return success;
        }

        /// <summary>
        /// Writes the COD register.
        /// </summary>
        /// <param name="address">The address of COD.</param>
        /// <param name="code">The value to write.</param>
        /// <returns>True when the drive accepted the write.</returns>
        private bool WriteCode(uint address, ushort code)
        {
            object[] reply = this.device.ProtocolsManager.ExecuteCommunicationService(
                _WriteObjectCommunicationServiceId,
                address,
                _NbObject,
                new byte[] { (byte)(code >> 8), (byte)(code & 0xFF) },
                _DestinationAddress,
                _PortId,
                ACTION_ID);

            return reply != null && reply.Length > 0 && reply[0] is bool && (bool)reply[0];
        }
        #endregion
    }
}
