// Stand-in of the host framework: the configurations of a parameter model.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Configurations
{
    /// <summary>
    /// A configuration: parameters, attributes of its own and sub-configurations.
    /// </summary>
    public interface IConfiguration
    {
        #region Properties

        /// <summary>
        /// Gets the id of the configuration.
        /// </summary>
        string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets one of the configuration's own parameters.
        /// </summary>
        /// <param name="id">The id of the parameter.</param>
        /// <returns>The parameter, or null when absent.</returns>
        IParameter GetParameter(string id);

        /// <summary>
        /// Gets the configuration's own parameters, as declared.
        /// </summary>
        /// <returns>The parameters.</returns>
        IList<IParameter> GetParameters();

        /// <summary>
        /// Gets an attribute of the configuration itself.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <returns>The attribute, or null when absent.</returns>
        IAttribute GetAttribute(string id);

        #endregion
    }

    /// <summary>
    /// A configuration read from a model file.
    /// </summary>
    internal sealed class Configuration : IConfiguration
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the configuration.</param>
        /// <param name="path">The path of the configuration inside its brick.</param>
        public Configuration(string id, string path)
        {
            this.Id = id;
            this.Path = path;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the configuration.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the path of the configuration inside its brick.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the own parameters, as declared.
        /// </summary>
        public IList<IParameter> Parameters { get; } = new List<IParameter>();

        /// <summary>
        /// Gets the attributes of the configuration itself.
        /// </summary>
        public IList<IAttribute> Attributes { get; } = new List<IAttribute>();

        /// <summary>
        /// Gets the sub-configurations, as declared.
        /// </summary>
        public IList<Configuration> Configurations { get; } = new List<Configuration>();

        #endregion

        #region Methods

        /// <summary>
        /// Finds a configuration among some configurations and their descendants (depth first, first match).
        /// </summary>
        /// <param name="configurations">The configurations to search.</param>
        /// <param name="id">The id of the configuration.</param>
        /// <returns>The configuration, or null.</returns>
        public static Configuration Find(IEnumerable<Configuration> configurations, string id)
        {
            foreach (Configuration configuration in configurations)
            {
                Configuration found = configuration.Id == id ? configuration : Configuration.Find(configuration.Configurations, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets one of the configuration's own parameters.
        /// </summary>
        /// <param name="id">The id of the parameter.</param>
        /// <returns>The parameter, or null when absent.</returns>
        public IParameter GetParameter(string id)
        {
            foreach (IParameter parameter in this.Parameters)
            {
                if (parameter.Id == id)
                {
                    return parameter;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the configuration's own parameters, as declared.
        /// </summary>
        /// <returns>A read-only view of the parameters.</returns>
        public IList<IParameter> GetParameters()
        {
            return new List<IParameter>(this.Parameters).AsReadOnly();
        }

        /// <summary>
        /// Gets an attribute of the configuration itself.
        /// </summary>
        /// <param name="id">The id of the attribute.</param>
        /// <returns>The attribute, or null when absent.</returns>
        public IAttribute GetAttribute(string id)
        {
            foreach (IAttribute attribute in this.Attributes)
            {
                if (attribute.Id == id)
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the own parameters and those of every sub-configuration, depth first.
        /// </summary>
        /// <param name="parameters">The list that receives the parameters.</param>
        public void CollectParameters(IList<IParameter> parameters)
        {
            foreach (IParameter parameter in this.Parameters)
            {
                parameters.Add(parameter);
            }

            foreach (Configuration configuration in this.Configurations)
            {
                configuration.CollectParameters(parameters);
            }
        }

        #endregion
    }
}
