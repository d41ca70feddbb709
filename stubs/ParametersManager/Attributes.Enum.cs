// Stand-in of the host framework: the enumerated attribute (a number with labels).
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ParametersManager.Valorizations.Attributes.Enum
{
    /// <summary>
    /// An attribute holding a number of type T whose text is a label (the label of index = value).
    /// </summary>
    /// <typeparam name="T">The integer type of the value (uint in the model files).</typeparam>
    public class EnumAttribute<T> : Attribute
        where T : struct, System.IConvertible
    {
        #region Fields

        /// <summary>
        /// The labels, indexed by value.
        /// </summary>
        private readonly List<string> labels;

        /// <summary>
        /// The value.
        /// </summary>
        private T value;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumAttribute{T}"/> class, 0.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <param name="labels">The labels, indexed by value.</param>
        public EnumAttribute(string id, IEnumerable<string> labels)
            : base(id)
        {
            this.labels = new List<string>(labels);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the number.
        /// </summary>
        /// <returns>The boxed T.</returns>
        public override object AsObject()
        {
            return this.value;
        }

        /// <summary>
        /// Gets the label of the value (its number when it has no label).
        /// </summary>
        /// <returns>The label.</returns>
        public override string AsString()
        {
            long index = this.value.ToInt64(CultureInfo.InvariantCulture);
            return index >= 0 && index < this.labels.Count ? this.labels[(int)index] : base.AsString();
        }

        /// <summary>
        /// Gets the bytes of the number.
        /// </summary>
        /// <returns>The bytes, as many as T has.</returns>
        public override byte[] AsBytes()
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            System.Array.Copy(System.BitConverter.GetBytes(this.value.ToInt64(CultureInfo.InvariantCulture)), bytes, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Stores a label (its index) or a number.
        /// </summary>
        /// <param name="value">The label or the number.</param>
        protected override void Assign(object value)
        {
            string text = value as string;
            int index = text == null ? -1 : this.labels.IndexOf(text.Trim());
            long number = index >= 0 ? index : Attribute.ToInteger(value);
            this.value = (T)System.Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
