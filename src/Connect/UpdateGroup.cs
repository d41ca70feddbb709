using System.Collections.Generic;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// A group of parameters refreshed from the drive in one request: their addresses are kept in
    /// ascending order, and the parameters in the same order.
    /// </summary>
    internal abstract class UpdateGroup
    {
        #region Constants and fields
        /// <summary>
        /// Attribute that receives the words read from the drive.
        /// </summary>
        private const string VALUE_ATTRIBUTE = "Value";

        /// <summary>
        /// The link to the drive.
        /// </summary>
        protected IProtocolsManagerPort protocolsManager;

        /// <summary>
        /// The addresses of the parameters, ascending.
        /// </summary>
        protected ushort[] addresses = new ushort[0];

        /// <summary>
        /// The parameters, in the order of their addresses.
        /// </summary>
        protected IList<IParameter> parameters = new List<IParameter>();

        /// <summary>
        /// The address of each parameter of the group.
        /// </summary>
        protected Dictionary<IParameter, ushort> dicoAddresses = new Dictionary<IParameter, ushort>();

        /// <summary>
        /// The most parameters the group holds.
        /// </summary>
        private readonly int maxParameters;

        /// <summary>
        /// The source of the value changes.
        /// </summary>
        private readonly IDeviceBrick changeOwner;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the UpdateGroup class.
        /// </summary>
        /// <param name="maxParameters">The most parameters the group holds.</param>
        /// <param name="protocolsManager">The link to the drive.</param>
        /// <param name="changeOwner">The source of the value changes.</param>
        protected UpdateGroup(int maxParameters, IProtocolsManagerPort protocolsManager, IDeviceBrick changeOwner)
        {
            this.maxParameters = maxParameters;
            this.protocolsManager = protocolsManager;
            this.changeOwner = changeOwner;
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Adds a parameter to the group.
        /// </summary>
        /// <param name="paramToAdd">The parameter.</param>
        /// <param name="address">Its address in the drive.</param>
        /// <returns>True when the parameter is in the group.</returns>
        public abstract bool AddOneParam(IParameter paramToAdd, ushort address);

        /// <summary>
        /// Removes a parameter from the group.
        /// </summary>
        /// <param name="paramToRemove">The parameter.</param>
        /// <returns>True when the parameter was in the group.</returns>
        public abstract bool RemoveOneParam(IParameter paramToRemove);

        /// <summary>
        /// Removes every parameter from the group.
        /// </summary>
        public abstract void ClearAllParams();

        /// <summary>
        /// Refreshes the parameters of the group from the drive.
        /// </summary>
        /// <returns>The result of the refresh.</returns>
        public abstract RefreshResult PerformOnUpdateStep();

        /// <summary>
        /// Opens what the group needs to refresh.
        /// </summary>
        /// <returns>True on success.</returns>
        public abstract bool Connect();

        /// <summary>
        /// Closes what Connect opened.
        /// </summary>
        /// <returns>True on success.</returns>
        public abstract bool Disconnect();
        #endregion

        #region Protected methods
        /// <summary>
        /// Adds a parameter when the group is not full, keeping the addresses ascending.
        /// </summary>
        /// <param name="paramToAdd">The parameter.</param>
        /// <param name="address">Its address in the drive.</param>
        /// <returns>True when the parameter is in the group, false when the group is full.</returns>
        protected bool AddOneParameterIfPossible(IParameter paramToAdd, ushort address)
        {
            bool result = true;
            if (!this.dicoAddresses.ContainsKey(paramToAdd))
            {
                if (this.parameters.Count < this.maxParameters)
                {
                    int index = 0;
                    while (index < this.addresses.Length && this.addresses[index] <= address)
                    {
                        index++;
                    }

                    List<ushort> newAddresses = new List<ushort>(this.addresses);
                    newAddresses.Insert(index, address);
                    this.addresses = newAddresses.ToArray();
                    this.parameters.Insert(index, paramToAdd);
                    this.dicoAddresses.Add(paramToAdd, address);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes a parameter from the group.
        /// </summary>
        /// <param name="paramToRemove">The parameter.</param>
        /// <returns>True when the parameter was in the group.</returns>
        protected bool RemoveOneParamIfPossible(IParameter paramToRemove)
        {
            bool result = false;
            int index = this.parameters.IndexOf(paramToRemove);
            if (index >= 0)
            {
                List<ushort> newAddresses = new List<ushort>(this.addresses);
                newAddresses.RemoveAt(index);
                this.addresses = newAddresses.ToArray();
                this.parameters.RemoveAt(index);
                this.dicoAddresses.Remove(paramToRemove);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Removes every parameter from the group.
        /// </summary>
        protected void Clear()
        {
            this.addresses = new ushort[0];
            this.parameters.Clear();
            this.dicoAddresses.Clear();
        }

        /// <summary>
        /// Writes a word read from the drive into the value of a parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">The word read.</param>
        protected void ChangeParamValue(IParameter parameter, ushort value)
        {
            IAttribute valueAttribute = parameter.GetAttribute(VALUE_ATTRIBUTE);
            if (valueAttribute != null)
            {
                valueAttribute.ChangeFrom(this.changeOwner, value);
            }
        }
        #endregion
    }
}
