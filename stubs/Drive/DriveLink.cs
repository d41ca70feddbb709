// Stand-in of the drive: its link (connections, protocol lock, communication services).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DD.ProtMgr.Architecture;

namespace Stubs.Drive
{
    /// <summary>
    /// The link to the drive: every answer is computed from the drive's state.
    /// </summary>
    public class DriveLink : IProtocolsManagerPort
    {
        #region Constants

        /// <summary>
        /// The fault file: read by its id, never listed.
        /// </summary>
        private const uint FaultFileId = 2;

        #endregion

        #region Fields

        /// <summary>
        /// The drive behind the link.
        /// </summary>
        private readonly Drive drive;

        /// <summary>
        /// Connect calls not yet matched by a Disconnect.
        /// </summary>
        private int connections;

        /// <summary>
        /// Whether the protocol lock is held.
        /// </summary>
        private bool locked;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the link to a drive.
        /// </summary>
        public DriveLink(Drive drive)
        {
            this.drive = drive;
            this.drive.WentOffline += (sender, e) => this.connections = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether a Connect is outstanding.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.connections > 0;
            }
        }

        #endregion

        #region IProtocolsManagerPort

        /// <summary>
        /// Takes the protocol lock; false while it is held.
        /// </summary>
        public bool LockProtocol()
        {
            if (this.locked)
            {
                return false;
            }

            this.locked = true;
            return true;
        }

        /// <summary>
        /// Releases the protocol lock.
        /// </summary>
        public void ReleaseProtocolLock()
        {
            this.locked = false;
        }

        /// <summary>
        /// True while the drive is offline.
        /// </summary>
        public bool IsInTimeout()
        {
            return !this.drive.Online;
        }

        /// <summary>
        /// Opens the link once more: { true, (byte)1 }; offline: { false, (byte)0 }.
        /// </summary>
        public object[] Connect()
        {
            if (!this.drive.Online)
            {
                return new object[] { false, (byte)0 };
            }

            this.connections++;
            return new object[] { true, (byte)1 };
        }

        /// <summary>
        /// Closes one Connect: { true }.
        /// </summary>
        public object[] Disconnect()
        {
            if (this.connections > 0)
            {
                this.connections--;
            }

            return new object[] { true };
        }

        /// <summary>
        /// Runs a service on the drive; null while offline or not connected, { false, null } for an unknown service.
        /// </summary>
        public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
        {
            if (!this.drive.Online || !this.IsConnected)
            {
                return null;
            }

            Drive d = this.drive;
            switch (serviceId)
            {
                case "NonConsecutiveRead":
                    return new object[] { true, ToUShorts(arguments[3]).Select(a => (object)new object[] { true, d.ReadRegister(a) }).ToArray() };
                case "UpdateStatusAndVelocity":
                    return new object[] { true, new object[] { d.Status, d.Velocity } };
                case "WriteCommandAndStatus":
                    d.LastCommand = Convert.ToUInt16(arguments[3]);
                    d.LastSpeed = Convert.ToUInt16(arguments[4]);
                    d.LastLockId = Convert.ToUInt16(arguments[5]);
                    return new object[] { true, null };
                case "IocReadObject":
                    return new object[] { true, this.ReadObjects(Convert.ToUInt16(arguments[0]), Convert.ToByte(arguments[1])) };
                case "IocWriteObject":
                    return new object[] { this.WriteObjects(Convert.ToUInt16(arguments[0]), Convert.ToByte(arguments[1]), (byte[])arguments[2]), null };
                case "ReadIdentificationObject":
                    return new object[] { true, new object[] { Convert.ToByte(arguments[3]), ToBytes(d.ProductId, 0, d.FirmwareWord) } };
                case "ReadFileList":
                    return new object[] { true, d.Files.Keys.Where(id => id != FaultFileId).OrderBy(id => id).SelectMany(id => ToBytes((ushort)(id >> 16), (ushort)id)).ToArray() };
                case "OpenSystemForDownload":
                    bool matches = ToUShorts(arguments[3]).Contains(d.ProductId);
                    d.SystemOpen |= matches;
                    return new object[] { matches, null };
                case "OpenSystemForUpload":
                    d.SystemOpen = true;
                    return new object[] { true, new ushort[] { d.ProductId } };
                case "WriteFile":
                    if (d.SystemOpen)
                    {
                        d.Files[Convert.ToUInt32(arguments[3])] = (byte[])((byte[])arguments[4]).Clone();
                    }

                    return new object[] { d.SystemOpen, null };
                case "ReadFile":
                    byte[] content = null;
                    bool found = d.SystemOpen && d.Files.TryGetValue(Convert.ToUInt32(arguments[3]), out content);
                    return new object[] { found, found ? content.Clone() : null };
                case "CloseSystem":
                    d.SystemOpen = false;
                    return new object[] { true, null };
                default:
                    return new object[] { false, null };
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The addresses of a list (ushort, uint or int items).
        /// </summary>
        private static IEnumerable<ushort> ToUShorts(object list)
        {
            return ((IEnumerable)list).Cast<object>().Select(a => Convert.ToUInt16(a));
        }

        /// <summary>
        /// Words as big-endian bytes.
        /// </summary>
        private static byte[] ToBytes(params ushort[] words)
        {
            return words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
        }

        /// <summary>
        /// Reads count registers from an address, 2 bytes each, big-endian.
        /// </summary>
        private byte[] ReadObjects(ushort address, byte count)
        {
            return ToBytes(Enumerable.Range(address, count).Select(a => this.drive.ReadRegister((ushort)a)).ToArray());
        }

        /// <summary>
        /// Writes count registers from an address; each object's share of the data is big-endian
        /// and only its last two bytes (the low 16 bits) are kept. False when the data does not fit.
        /// </summary>
        private bool WriteObjects(ushort address, byte count, byte[] data)
        {
            int size = count == 0 || data == null ? 0 : data.Length / count;
            if (size < 2 || size * count != data.Length)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                int last = (i * size) + size - 1;
                this.drive.WriteRegister((ushort)(address + i), (ushort)((data[last - 1] << 8) | data[last]));
            }

            return true;
        }

        #endregion
    }
}
