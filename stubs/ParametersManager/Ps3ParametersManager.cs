// Stand-in of the host framework: the PS3 parameters manager (consistency switch and factory reset).
using System.Collections.Generic;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace Ps3ParametersManager
{
    /// <summary>
    /// The port of a PS3 parameters manager.
    /// </summary>
    public interface IPs3ParametersManagerPort : IParametersManagerPort
    {
        #region Methods

        /// <summary>
        /// Turns the consistency checks off.
        /// </summary>
        /// <returns>True when they were on.</returns>
        bool DisableConsistency();

        /// <summary>
        /// Turns the consistency checks on.
        /// </summary>
        void EnableConsistency();

        /// <summary>
        /// Updates the read-only property of the parameters.
        /// </summary>
        void UpdateReadOnlyPropertyOfParameters();

        #endregion
    }

    /// <summary>
    /// A parameters manager with a consistency switch and a factory reset.
    /// </summary>
    public class Ps3ParametersManagerBrick : ParametersManagerBrick, IPs3ParametersManagerPort
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Ps3ParametersManagerBrick"/> class, consistency on.
        /// </summary>
        /// <param name="id">The id of the brick.</param>
        public Ps3ParametersManagerBrick(string id)
            : base(id)
        {
            this.ConsistencyEnabled = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the consistency checks are on.
        /// </summary>
        public bool ConsistencyEnabled { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Turns the consistency checks off.
        /// </summary>
        /// <returns>True when they were on.</returns>
        public bool DisableConsistency()
        {
            bool wasEnabled = this.ConsistencyEnabled;
            this.ConsistencyEnabled = false;
            return wasEnabled;
        }

        /// <summary>
        /// Turns the consistency checks on.
        /// </summary>
        public void EnableConsistency()
        {
            this.ConsistencyEnabled = true;
        }

        /// <summary>
        /// Updates the read-only property of the parameters: the stand-in's parameters carry none, so nothing changes.
        /// </summary>
        public void UpdateReadOnlyPropertyOfParameters()
        {
        }

        /// <summary>
        /// Puts FactoryValue into Value for every parameter of every configuration that has both.
        /// </summary>
        public void ResetToFactorySettings()
        {
            List<IParameter> parameters = new List<IParameter>();
            foreach (IModel model in this.Models)
            {
                foreach (Configuration configuration in ((ParameterModel)model).Configurations)
                {
                    configuration.CollectParameters(parameters);
                }
            }

            foreach (IParameter parameter in parameters)
            {
                IAttribute factoryValue = parameter.GetAttribute("FactoryValue");
                IAttribute value = parameter.GetAttribute("Value");
                if (factoryValue != null && value != null)
                {
                    value.ChangeFrom(this, factoryValue.AsObject());
                }
            }
        }

        #endregion
    }
}
