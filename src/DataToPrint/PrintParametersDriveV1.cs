namespace Nano3DriveV1DeviceServices.DataToPrint
{
    using System;

    using DD.SysDev.Architecture;
    using DD.DEV;
    
    /// <summary>
    /// Customization of GetParameterTableToPrint.
    /// Used by EngineeringToolboxFdtCpF to get the parameters to print in the report FDT document. 
    /// We redefine the methods to manage in a special way the data sources and the faults which are not seen as leaf in the data tree :
    ///    - GRP#ParametersListDataSources
    ///    - GRP#FaultDataSources
    /// The customization consists in managing the data using the corresponding data comes from the group and not 
    /// searching into the VALUES attributes of the leafs of the tree.
    /// </summary>
    public class PrintParametersDriveV1 : GetParameterTableToPrint
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public PrintParametersDriveV1(DeviceBrick serviceOwner)
            : base(serviceOwner)
        {
            // nothing to do
        }

        /// <summary>
        /// Returns the value to map according to :
        ///    - the Path of the data. There's a special way to print the raw data of the parameters grouped in the source files and
        /// the fault group files.
        ///    - the type of requested information.
        /// </summary>
        /// <param name="fdtDocVariable">Type of requested information</param>
        /// <returns>Value associated with the FDT document variable</returns>
        protected override string GetFdtDocumentVariableMapping(eFdtDocVariable fdtDocVariable)
        {
            String result = null;
            // Data-source parameters are group entries, not leaves, so each report column maps to
            // an attribute name of that group entry instead of the leaf VALUES lookup.
            if (m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#ParametersListDataSources"))
            {
                switch (fdtDocVariable)
                {
                    case eFdtDocVariable.Reference:
                        result = "Code";
                        break;
                    case eFdtDocVariable.DescriptionLabel:
                        result = "LongLabel";
                        break;
                    case eFdtDocVariable.ProgDefaultValue:
                        result = "CurrentValue";
                        break;
                    case eFdtDocVariable.ProgMinValue:
                        result = "MinValue";
                        break;
                    case eFdtDocVariable.ProgMaxValue:
                        result = "MaxValue";
                        break;
                    case eFdtDocVariable.IsUserModified:
                        result = "Modified";
                        break;
                     // Any other requested column returns null, which leaves that column empty for
                     // these entries.
                     default:
                        result = null;
                        break;
                }
            }
            // Checked separately from the data-source branch; the two prefixes do not overlap, so
            // at most one branch sets the result.
            if (m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#FaultDataSources"))
            {
                switch (fdtDocVariable)
                {
                    case eFdtDocVariable.Reference:
                        result = "Code";
                        break;
                    case eFdtDocVariable.DescriptionLabel:
                        result = "LongLabel";
                        break;
                    case eFdtDocVariable.ProgDefaultValue:
                        // Board fault entries have no Value column; they report a Status in the
                        // modified column instead, while other fault entries report a Value and no
                        // modified flag.
                        if (!m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#FaultDataSources|GRP#FaultDataSources.TVFault.Board"))
                        {
                            result = "Value";
                        }
                        break;
                    case eFdtDocVariable.IsUserModified:
                        if (m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#FaultDataSources|GRP#FaultDataSources.TVFault.Board"))
                        {
                            result = "Status";
                        }
                        break;
                }
            }
            // Null means the element has no mapping for this column.
            return result;
        }
    }
}
