// Stand-in of the host framework: the parameters of a parameter model and the base of its elements.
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

        #endregion
    }

    /// <summary>
    /// An element read from a model file (configuration, group or parameter): its id, its path and its attributes.
    /// </summary>
    internal abstract class ModelElement
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelElement"/> class, with no attribute.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="path">The path of the element inside its brick.</param>
        protected ModelElement(string id, string path)
        {
            this.Id = id;
            this.Path = path;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the element.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the path of the element inside its brick.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the attributes of the element itself, as declared (a group has none).
        /// </summary>
        public List<IAttribute> Attributes { get; } = new List<IAttribute>();

        #endregion

        #region Methods

        /// <summary>
        /// Gets an attribute of the element itself.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <returns>The attribute, or null when absent.</returns>
        public IAttribute GetAttribute(string id)
        {
            return this.Attributes.Find(attribute => attribute.Id == id);
        }

        #endregion
    }

    /// <summary>
    /// An element read from a model file that holds parameters and sub-elements of its own kind (a configuration or a group).
    /// </summary>
    /// <typeparam name="T">The kind of the element and of its sub-elements.</typeparam>
    internal abstract class ParameterHolder<T> : ModelElement
        where T : ParameterHolder<T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterHolder{T}"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="path">The path of the element inside its brick.</param>
        protected ParameterHolder(string id, string path)
            : base(id, path)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the own parameters, as declared.
        /// </summary>
        public List<IParameter> Parameters { get; } = new List<IParameter>();

        /// <summary>
        /// Gets the sub-elements, as declared.
        /// </summary>
        public List<T> Children { get; } = new List<T>();

        #endregion

        #region Methods

        /// <summary>
        /// Finds an element among some elements and their descendants (depth first, first match).
        /// </summary>
        /// <param name="elements">The elements to search.</param>
        /// <param name="id">The id of the element.</param>
        /// <returns>The element, or null.</returns>
        public static T Find(IEnumerable<T> elements, string id)
        {
            foreach (T element in elements)
            {
                T found = element.Id == id ? element : ParameterHolder<T>.Find(element.Children, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets one of the own parameters.
        /// </summary>
        /// <param name="id">The id of the parameter.</param>
        /// <returns>The parameter, or null when absent.</returns>
        public IParameter GetParameter(string id)
        {
            return this.Parameters.Find(parameter => parameter.Id == id);
        }

        /// <summary>
        /// Gets the own parameters, as declared.
        /// </summary>
        /// <returns>A read-only view of the parameters.</returns>
        public IList<IParameter> GetParameters()
        {
            return new List<IParameter>(this.Parameters).AsReadOnly();
        }

        /// <summary>
        /// Collects the own parameters and those of every sub-element, depth first.
        /// </summary>
        /// <param name="parameters">The list that receives the parameters.</param>
        public void CollectParameters(IList<IParameter> parameters)
        {
            foreach (IParameter parameter in this.Parameters)
            {
                parameters.Add(parameter);
            }

            foreach (T child in this.Children)
            {
                child.CollectParameters(parameters);
            }
        }

        #endregion
    }

    /// <summary>
    /// A parameter read from a model file.
    /// </summary>
    internal sealed class Parameter : ModelElement, IParameter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Parameter"/> class, with no attribute.
        /// </summary>
        /// <param name="id">The id of the parameter.</param>
        /// <param name="path">The path of the parameter inside its brick.</param>
        public Parameter(string id, string path)
            : base(id, path)
        {
        }

        #endregion
    }
}
