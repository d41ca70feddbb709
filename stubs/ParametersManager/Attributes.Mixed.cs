// Stand-in of the host framework: the mixed 16-bit attribute (a signed 16-bit value that wraps).
namespace ParametersManager.Valorizations.Attributes.Mixed
{
    /// <summary>
    /// An attribute holding a 16-bit value that is written from signed or unsigned numbers alike.
    /// </summary>
    public class Int16MixedAttribute : Int16Attribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Int16MixedAttribute"/> class, 0.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        public Int16MixedAttribute(string id)
            : base(id)
        {
        }

        #endregion
    }
}
