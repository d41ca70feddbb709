// Stand-in of the host framework: the copier of attributes between configurations.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Tools
{
    /// <summary>
    /// Copies attributes of the parameters of one configuration into the same-id parameters of another.
    /// </summary>
    public class ParametersManagerElementCopier
    {
        #region Fields

        /// <summary>
        /// The mappings: attribute read in the source, attribute written in the destination.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> mappings = new List<KeyValuePair<string, string>>();

        #endregion

        #region Methods

        /// <summary>
        /// Forgets every mapping.
        /// </summary>
        public void Reset()
        {
            this.mappings.Clear();
        }

        /// <summary>
        /// Adds a mapping.
        /// </summary>
        /// <param name="from">The attribute read in the source parameter.</param>
        /// <param name="to">The attribute written in the destination parameter.</param>
        public void AddAttributeToCopy(string from, string to)
        {
            this.mappings.Add(new KeyValuePair<string, string>(from, to));
        }

        /// <summary>
        /// For each parameter of the destination (sub-configurations included) that has a same-id parameter in
        /// the source (at any depth), copies every mapped attribute that exists on both sides.
        /// </summary>
        /// <param name="source">The configuration read.</param>
        /// <param name="destination">The configuration written.</param>
        public void CopyConfiguration(IConfiguration source, IConfiguration destination)
        {
            Dictionary<string, IParameter> sources = new Dictionary<string, IParameter>();
            foreach (IParameter parameter in ParametersManagerElementCopier.AllParameters(source))
            {
                if (!sources.ContainsKey(parameter.Id))
                {
                    sources.Add(parameter.Id, parameter);
                }
            }

            foreach (IParameter target in ParametersManagerElementCopier.AllParameters(destination))
            {
                IParameter origin;
                if (!sources.TryGetValue(target.Id, out origin))
                {
                    continue;
                }

                foreach (KeyValuePair<string, string> mapping in this.mappings)
                {
                    IAttribute from = origin.GetAttribute(mapping.Key);
                    IAttribute to = target.GetAttribute(mapping.Value);
                    if (from != null && to != null)
                    {
                        to.ChangeFrom(this, from.AsObject());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parameters of a configuration and of its sub-configurations, depth first.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The parameters.</returns>
        private static IList<IParameter> AllParameters(IConfiguration configuration)
        {
            List<IParameter> parameters = new List<IParameter>();
            Configuration known = configuration as Configuration;
            if (known != null)
            {
                known.CollectParameters(parameters);
            }
            else if (configuration != null)
            {
                parameters.AddRange(configuration.GetParameters());
            }

            return parameters;
        }

        #endregion
    }
}
