// Stand-in of the host framework: the attributes that hold the values of the parameter model.
using System;
using System.Globalization;
using System.Text;

namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// An attribute: a value of its own type, changed from any value and read in several forms.
    /// </summary>
    public interface IAttribute
    {
        #region Properties

        /// <summary>
        /// Gets the id of the attribute.
        /// </summary>
        string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the value, converted to the attribute's own type.
        /// </summary>
        /// <param name="source">Who changes it.</param>
        /// <param name="value">The new value.</param>
        void ChangeFrom(object source, object value);

        /// <summary>
        /// Changes the value from text, parsed to the attribute's own type.
        /// </summary>
        /// <param name="source">Who changes it.</param>
        /// <param name="text">The new value as text.</param>
        void ChangeFromString(object source, string text);

        /// <summary>
        /// Gets the value boxed in the attribute's own type.
        /// </summary>
        /// <returns>The value.</returns>
        object AsObject();

        /// <summary>
        /// Gets the value as invariant text.
        /// </summary>
        /// <returns>The text.</returns>
        string AsString();

        /// <summary>
        /// Gets the value as a boolean.
        /// </summary>
        /// <returns>The boolean.</returns>
        bool AsBoolean();

        /// <summary>
        /// Gets the bytes of the value (BitConverter order; UTF-8 for text).
        /// </summary>
        /// <returns>The bytes.</returns>
        byte[] AsBytes();

        #endregion
    }

    /// <summary>
    /// The base of the attributes: conversions shared by every type.
    /// </summary>
    public abstract class Attribute : IAttribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Attribute"/> class.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        protected Attribute(string id)
        {
            this.Id = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the attribute.
        /// </summary>
        public string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the value, converted to the attribute's own type.
        /// </summary>
        /// <param name="source">Who changes it.</param>
        /// <param name="value">The new value.</param>
        public void ChangeFrom(object source, object value)
        {
            this.Assign(value);
        }

        /// <summary>
        /// Changes the value from text, parsed to the attribute's own type.
        /// </summary>
        /// <param name="source">Who changes it.</param>
        /// <param name="text">The new value as text.</param>
        public void ChangeFromString(object source, string text)
        {
            this.Assign(text);
        }

        /// <summary>
        /// Gets the value boxed in the attribute's own type.
        /// </summary>
        /// <returns>The value.</returns>
        public abstract object AsObject();

        /// <summary>
        /// Gets the value as invariant text ("True"/"False" for booleans).
        /// </summary>
        /// <returns>The text.</returns>
        public virtual string AsString()
        {
            return Convert.ToString(this.AsObject(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the value as a boolean: a number is true when not zero.
        /// </summary>
        /// <returns>The boolean.</returns>
        public bool AsBoolean()
        {
            return Attribute.ToBoolean(this.AsObject());
        }

        /// <summary>
        /// Gets the bytes of the value.
        /// </summary>
        /// <returns>The bytes.</returns>
        public abstract byte[] AsBytes();

        /// <summary>
        /// Stores a value, converted to the attribute's own type.
        /// </summary>
        /// <param name="value">The value.</param>
        protected abstract void Assign(object value);

        /// <summary>
        /// Converts a value to a 64-bit integer: a boolean gives 0/1, text is parsed, a number is cast unchecked.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The integer.</returns>
        protected static long ToInteger(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            bool flag;
            string text = value as string;
            if (text != null)
            {
                return bool.TryParse(text.Trim(), out flag) ? (flag ? 1 : 0) : long.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }

            if (value is ulong)
            {
                return unchecked((long)(ulong)value);
            }

            if (value is double || value is float)
            {
                return unchecked((long)Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }

            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a value to a boolean: a boolean as is, "True"/"False" text, a number (or numeric text) not zero.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The boolean.</returns>
        protected static bool ToBoolean(object value)
        {
            return value is bool ? (bool)value : Attribute.ToInteger(value) != 0;
        }

        #endregion
    }

    /// <summary>
    /// An attribute holding text.
    /// </summary>
    public class StringAttribute : Attribute
    {
        #region Fields

        /// <summary>
        /// The value.
        /// </summary>
        private string value = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringAttribute"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public StringAttribute(string id)
            : base(id)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <returns>The boxed string.</returns>
        public override object AsObject()
        {
            return this.value;
        }

        /// <summary>
        /// Gets the UTF-8 bytes of the text.
        /// </summary>
        /// <returns>The bytes.</returns>
        public override byte[] AsBytes()
        {
            return Encoding.UTF8.GetBytes(this.value);
        }

        /// <summary>
        /// Stores the invariant text of a value (empty for null).
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Assign(object value)
        {
            this.value = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }

    /// <summary>
    /// An attribute holding a boolean.
    /// </summary>
    public class BooleanAttribute : Attribute
    {
        #region Fields

        /// <summary>
        /// The value.
        /// </summary>
        private bool value;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanAttribute"/> class, false.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public BooleanAttribute(string id)
            : base(id)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the boolean.
        /// </summary>
        /// <returns>The boxed bool.</returns>
        public override object AsObject()
        {
            return this.value;
        }

        /// <summary>
        /// Gets the byte of the boolean.
        /// </summary>
        /// <returns>The bytes.</returns>
        public override byte[] AsBytes()
        {
            return BitConverter.GetBytes(this.value);
        }

        /// <summary>
        /// Stores a value as a boolean.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Assign(object value)
        {
            this.value = Attribute.ToBoolean(value);
        }

        #endregion
    }

    /// <summary>
    /// An attribute holding a signed 16-bit integer.
    /// </summary>
    public class Int16Attribute : Attribute
    {
        #region Fields

        /// <summary>
        /// The value.
        /// </summary>
        private short value;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Int16Attribute"/> class, 0.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public Int16Attribute(string id)
            : base(id)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the integer.
        /// </summary>
        /// <returns>The boxed short.</returns>
        public override object AsObject()
        {
            return this.value;
        }

        /// <summary>
        /// Gets the bytes of the integer.
        /// </summary>
        /// <returns>The bytes.</returns>
        public override byte[] AsBytes()
        {
            return BitConverter.GetBytes(this.value);
        }

        /// <summary>
        /// Stores a value, wrapped to 16 bits.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Assign(object value)
        {
            this.value = unchecked((short)Attribute.ToInteger(value));
        }

        #endregion
    }

    /// <summary>
    /// An attribute holding an unsigned 16-bit integer.
    /// </summary>
    public class UInt16Attribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt16Attribute"/> class, 0.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public UInt16Attribute(string id)
            : base(id)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the value.
        /// </summary>
        public ushort Value { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the integer.
        /// </summary>
        /// <returns>The boxed ushort.</returns>
        public override object AsObject()
        {
            return this.Value;
        }

        /// <summary>
        /// Gets the bytes of the integer.
        /// </summary>
        /// <returns>The bytes.</returns>
        public override byte[] AsBytes()
        {
            return BitConverter.GetBytes(this.Value);
        }

        /// <summary>
        /// Stores a value, wrapped to 16 bits.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Assign(object value)
        {
            this.Value = unchecked((ushort)Attribute.ToInteger(value));
        }

        #endregion
    }

    /// <summary>
    /// An attribute holding an unsigned 32-bit integer.
    /// </summary>
    public class UInt32Attribute : Attribute
    {
        #region Fields

        /// <summary>
        /// The value.
        /// </summary>
        private uint value;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt32Attribute"/> class, 0.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public UInt32Attribute(string id)
            : base(id)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the integer.
        /// </summary>
        /// <returns>The boxed uint.</returns>
        public override object AsObject()
        {
            return this.value;
        }

        /// <summary>
        /// Gets the bytes of the integer.
        /// </summary>
        /// <returns>The bytes.</returns>
        public override byte[] AsBytes()
        {
            return BitConverter.GetBytes(this.value);
        }

        /// <summary>
        /// Stores a value, wrapped to 32 bits.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Assign(object value)
        {
            this.value = unchecked((uint)Attribute.ToInteger(value));
        }

        #endregion
    }
}
