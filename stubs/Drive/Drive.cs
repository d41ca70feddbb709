// Stand-in of the drive: the device's state (registers, protection code, identification, status, files).
using System;
using System.Collections.Generic;

namespace Stubs.Drive
{
    /// <summary>
    /// The state of the drive: what its link reads and writes, and what its user sets on it.
    /// </summary>
    public class Drive
    {
        #region Constants

        /// <summary>
        /// Run bit of the command word.
        /// </summary>
        private const ushort RunCommandBit = 0x0001;

        /// <summary>
        /// Reverse bit of the command word.
        /// </summary>
        private const ushort ReverseCommandBit = 0x0004;

        /// <summary>
        /// Status bit 2: the motor is running.
        /// </summary>
        private const uint MotorRunningStatusBit = 0x0004;

        /// <summary>
        /// Status bit 4: the motor turns in reverse.
        /// </summary>
        private const uint ReverseStatusBit = 0x0010;

        #endregion

        #region Fields

        /// <summary>
        /// Whether the drive answers on its link.
        /// </summary>
        private bool online = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a drive that is online, unprotected, with no register written and no file.
        /// </summary>
        public Drive()
        {
            this.Registers = new SortedDictionary<ushort, ushort>();
            this.Files = new SortedDictionary<uint, byte[]>();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the drive goes offline (its links drop their connections).
        /// </summary>
        internal event EventHandler WentOffline;

        #endregion

        #region Properties

        /// <summary>
        /// The 16-bit registers written so far, by address; a register never written reads 0.
        /// </summary>
        public IDictionary<ushort, ushort> Registers { get; private set; }

        /// <summary>
        /// The protection code; 0 = none.
        /// </summary>
        public ushort Code { get; set; }

        /// <summary>
        /// Whether the protection is locked.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// The product id of the identification object (word 0).
        /// </summary>
        public ushort ProductId { get; set; }

        /// <summary>
        /// The firmware word of the identification object (word 2; high byte: major nibble, minor nibble).
        /// </summary>
        public ushort FirmwareWord { get; set; }

        /// <summary>
        /// The status bits the user set (bits 2 and 4 are overridden by the last command).
        /// </summary>
        public uint StatusBits { get; set; }

        /// <summary>
        /// The last command word received.
        /// </summary>
        public ushort LastCommand { get; set; }

        /// <summary>
        /// The last speed received.
        /// </summary>
        public ushort LastSpeed { get; set; }

        /// <summary>
        /// The last lock id received.
        /// </summary>
        public ushort LastLockId { get; set; }

        /// <summary>
        /// The configuration files, by file id.
        /// </summary>
        public IDictionary<uint, byte[]> Files { get; private set; }

        /// <summary>
        /// Whether the file system is open for a transfer.
        /// </summary>
        public bool SystemOpen { get; set; }

        /// <summary>
        /// The register address of COD (set by the host from the model).
        /// </summary>
        public ushort CodAddress { get; set; }

        /// <summary>
        /// Whether the drive answers on its link; going offline drops every link's connections.
        /// </summary>
        public bool Online
        {
            get
            {
                return this.online;
            }

            set
            {
                this.online = value;
                if (!value)
                {
                    this.WentOffline?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The status word: StatusBits, with bit 2 = run bit and bit 4 = reverse bit of the last command.
        /// </summary>
        public uint Status
        {
            get
            {
                uint status = this.StatusBits & ~(MotorRunningStatusBit | ReverseStatusBit);
                if ((this.LastCommand & RunCommandBit) != 0)
                {
                    status |= MotorRunningStatusBit;
                }

                if ((this.LastCommand & ReverseCommandBit) != 0)
                {
                    status |= ReverseStatusBit;
                }

                return status;
            }
        }

        /// <summary>
        /// The velocity: the last speed while the run bit is set, else 0.
        /// </summary>
        public ushort Velocity
        {
            get
            {
                return (this.LastCommand & RunCommandBit) != 0 ? this.LastSpeed : (ushort)0;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The user sets a code on the drive's keypad: a non-zero code locks the drive.
        /// </summary>
        public void SetCode(ushort code)
        {
            this.Code = code;
            this.Locked = code != 0;
        }

        /// <summary>
        /// Reads a register. COD reads 0 without a code, 1 while locked, else the code.
        /// </summary>
        public ushort ReadRegister(ushort address)
        {
            if (address == this.CodAddress)
            {
                return this.Code == 0 ? (ushort)0 : this.Locked ? (ushort)1 : this.Code;
            }

            ushort value;
            return this.Registers.TryGetValue(address, out value) ? value : (ushort)0;
        }

        /// <summary>
        /// Writes a register. On COD: while locked the right code unlocks (others are ignored);
        /// while unlocked the value becomes the new code (0 removes it), the drive staying unlocked.
        /// </summary>
        public void WriteRegister(ushort address, ushort value)
        {
            if (address != this.CodAddress)
            {
                this.Registers[address] = value;
            }
            else if (!this.Locked)
            {
                this.Code = value;
            }
            else if (value == this.Code)
            {
                this.Locked = false;
            }
        }

        #endregion
    }
}
