using System.Globalization;

namespace Nano3DriveV1DeviceServices.Common
{
    /// <summary>
    /// The id of a configuration file of the drive, 4 bytes big-endian on the link.
    /// </summary>
    public class FileId
    {
        #region Constants
        /// <summary>
        /// The number of bytes of a file id on the link.
        /// </summary>
        public const int _Size = 4;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the value of the id.
        /// </summary>
        public uint Value { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the id from 4 bytes big-endian.
        /// </summary>
        /// <param name="buffer">The bytes.</param>
        /// <param name="offset">The index of the first byte of the id.</param>
        public void FromBuffer(byte[] buffer, int offset)
        {
            uint value = 0;
            for (int index = offset; index < offset + _Size; index++)
            {
                value = (value << 8) | buffer[index];
            }

            this.Value = value;
        }

        /// <summary>
        /// Returns the id of the file in the device model, 8 hexadecimal digits.
        /// </summary>
        /// <returns>The id, e.g. "00000002".</returns>
        public override string ToString()
        {
            return this.Value.ToString("X8", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
