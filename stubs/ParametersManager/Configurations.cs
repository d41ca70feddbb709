// Stand-in of the host framework: the configurations of a parameter model.
using System.Collections.Generic;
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

        #endregion
    }

    /// <summary>
    /// A configuration read from a model file (its children are its sub-configurations).
    /// </summary>
    internal sealed class Configuration : ParameterHolder<Configuration>, IConfiguration
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the configuration.</param>
        /// <param name="path">The path of the configuration inside its brick.</param>
        public Configuration(string id, string path)
            : base(id, path)
        {
        }

        #endregion
    }
}
