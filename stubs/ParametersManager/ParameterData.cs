// Stand-in of the host framework: the data of one parameter written to a device.
using System;
using System.Globalization;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.ParameterData
{
    /// <summary>
    /// The address, the 32-bit value and the outcome of one parameter written to a device.
    /// </summary>
    public class ParameterData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterData"/> class.
        /// </summary>
        /// <param name="address">The register address of the parameter.</param>
        public ParameterData(ushort address)
        {
            this.ParameterAddress = address;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the register address of the parameter.
        /// </summary>
        public ushort ParameterAddress { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the write succeeded.
        /// </summary>
        public bool Success { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the value of an attribute (a boolean gives 0/1).
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void ValueFromAttribute(IAttribute attribute)
        {
            object value = attribute.AsObject();
            this.Value = value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
