// Stand-in of the host framework: the attribute that marks a default service.
using System;

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>
    /// Marks a service class as the default service of its kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultServiceAttribute : System.Attribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultServiceAttribute"/> class.
        /// </summary>
        /// <param name="isDefault">Whether the service is the default one.</param>
        public DefaultServiceAttribute(bool isDefault)
        {
            this.IsDefault = isDefault;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the service is the default one.
        /// </summary>
        public bool IsDefault { get; }

        #endregion
    }
}
