// Stand-in of the host framework: the parameters of a parameter model.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Valorizations.Parameters
{
    /// <summary>
    /// A parameter: its id, its path and its attributes.
    /// </summary>
    public interface IParameter
    {
        #region Properties

        /// <summary>
        /// Gets the id of the parameter.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the path of the parameter inside its brick (where it is declared).
        /// </summary>
        string Path { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an attribute of the parameter.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <returns>The attribute, or null when absent.</returns>
        IAttribute GetAttribute(string id);

        /// <summary>
        /// Gets the attributes of the parameter, as declared.
        /// </summary>
        /// <returns>The attributes.</returns>
        IList<IAttribute> GetAttributes();

        #endregion
    }

    /// <summary>
    /// A parameter read from a model file.
    /// </summary>
    internal sealed class Parameter : IParameter
    {
        #region Fields

        /// <summary>
        /// The attributes, as declared.
        /// </summary>
        private readonly List<IAttribute> attributes = new List<IAttribute>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Parameter"/> class, with no attribute.
        /// </summary>
        /// <param name="id">The id of the parameter.</param>
        /// <param name="path">The path of the parameter inside its brick.</param>
        public Parameter(string id, string path)
        {
            this.Id = id;
            this.Path = path;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the parameter.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the path of the parameter inside its brick.
        /// </summary>
        public string Path { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds an attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void AddAttribute(IAttribute attribute)
        {
            this.attributes.Add(attribute);
        }

        /// <summary>
        /// Gets an attribute of the parameter.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <returns>The attribute, or null when absent.</returns>
        public IAttribute GetAttribute(string id)
        {
            return this.attributes.Find(attribute => attribute.Id == id);
        }

        /// <summary>
        /// Gets the attributes of the parameter, as declared.
        /// </summary>
        /// <returns>A read-only view of the attributes.</returns>
        public IList<IAttribute> GetAttributes()
        {
            return this.attributes.AsReadOnly();
        }

        #endregion
    }
}
