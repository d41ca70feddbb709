// Stand-in of the host framework: the report generator's table of the parameters to print.
using System;
using System.Collections.Generic;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace DD.DEV
{
    /// <summary>
    /// The columns of the report, in their order.
    /// </summary>
    public enum eFdtDocVariable
    {
        /// <summary>
        /// The reference (code) of the parameter.
        /// </summary>
        Reference,

        /// <summary>
        /// The description label.
        /// </summary>
        DescriptionLabel,

        /// <summary>
        /// The value in the program.
        /// </summary>
        ProgDefaultValue,

        /// <summary>
        /// The minimum value.
        /// </summary>
        ProgMinValue,

        /// <summary>
        /// The maximum value.
        /// </summary>
        ProgMaxValue,

        /// <summary>
        /// Whether the user modified the parameter.
        /// </summary>
        IsUserModified
    }

    /// <summary>
    /// Builds the table of the parameters under a path, one row a parameter, one cell a column.
    /// </summary>
    public class GetParameterTableToPrint
    {
        #region Fields

        /// <summary>
        /// The parameter whose row is being built.
        /// </summary>
        protected IParameter m_elementToPrint;

        /// <summary>
        /// The device whose parameters are printed.
        /// </summary>
        private readonly DeviceBrick serviceOwner;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetParameterTableToPrint"/> class.
        /// </summary>
        /// <param name="serviceOwner">The device whose parameters are printed.</param>
        public GetParameterTableToPrint(DeviceBrick serviceOwner)
        {
            this.serviceOwner = serviceOwner;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the table of the parameters under a path of the device's parameters manager.
        /// </summary>
        /// <param name="path">The path of a model, configuration, group or parameter.</param>
        /// <returns>One row a parameter, one cell a column in the order of <see cref="eFdtDocVariable"/>.</returns>
        public IList<string[]> GetTable(string path)
        {
            List<IParameter> parameters = new List<IParameter>();
            GetParameterTableToPrint.Collect(this.serviceOwner.ParametersManager.GetElement(path), parameters);
            Array columns = Enum.GetValues(typeof(eFdtDocVariable));
            List<string[]> table = new List<string[]>();
            foreach (IParameter parameter in parameters)
            {
                this.m_elementToPrint = parameter;
                string[] row = new string[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    string attributeId = this.GetFdtDocumentVariableMapping((eFdtDocVariable)columns.GetValue(i));
                    IAttribute attribute = attributeId == null ? null : parameter.GetAttribute(attributeId);
                    row[i] = attribute == null ? string.Empty : attribute.AsString();
                }

                table.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Gets the name of the attribute printed in a column for the current element.
        /// </summary>
        /// <param name="fdtDocVariable">The column.</param>
        /// <returns>The attribute id, null for an empty cell.</returns>
        protected virtual string GetFdtDocumentVariableMapping(eFdtDocVariable fdtDocVariable)
        {
            return null;
        }

        /// <summary>
        /// Collects the parameters under an element, depth first: its own parameters, then those of its children.
        /// </summary>
        /// <param name="element">A model, configuration, group or parameter.</param>
        /// <param name="parameters">The list that receives the parameters.</param>
        private static void Collect(object element, IList<IParameter> parameters)
        {
            if (element is IParameter)
            {
                parameters.Add((IParameter)element);
            }
            else if (element is IGroup)
            {
                IGroup group = (IGroup)element;
                foreach (IParameter parameter in group.GetParameters())
                {
                    parameters.Add(parameter);
                }

                foreach (IGroup subGroup in group.GetGroups())
                {
                    GetParameterTableToPrint.Collect(subGroup, parameters);
                }
            }
            else if (element is Configuration)
            {
                ((Configuration)element).CollectParameters(parameters);
            }
            else if (element is ParameterModel)
            {
                ParameterModel model = (ParameterModel)element;
                foreach (Configuration configuration in model.Configurations)
                {
                    configuration.CollectParameters(parameters);
                }

                foreach (IGroup group in model.Groups)
                {
                    GetParameterTableToPrint.Collect(group, parameters);
                }
            }
        }

        #endregion
    }
}
