using System;
using System.Collections.Generic;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// Refresh group that stores the raw words read from the drive instead of writing them into the
    /// parameter model.
    /// </summary>
    internal class UpdateReadRawGroup : UpdateGroup
    {
        public Dictionary<IParameter, ushort> RawParametersValuesDic
        {
            get
            {
                return this.rawParametersValuesDic;
            }
        }

        // Altivar serial port address
        private const byte SYSTEM_DEVICE_ADD = 0x01;

        // Port id
        private const byte PORT_ID = 0;

        // max param in one group.
        private const int MAX_PARAM_IN_GROUP = 24;

        // Modbus action name
        private const string ACTION_ID = "ParametersSynchro";

        /// <summary>
        /// Holds one entry per added parameter, starting at 0 until the first successful read.
        /// </summary>
        private readonly Dictionary<IParameter, ushort> rawParametersValuesDic = new Dictionary<IParameter, ushort>();

        protected object lockObject = new object();
        public UpdateReadRawGroup(IProtocolsManagerPort protocolsManager, IDeviceBrick changeOwner)
            : base(MAX_PARAM_IN_GROUP, protocolsManager, changeOwner)
        {
        }

        public override bool AddOneParam(IParameter paramToAdd, ushort address)
        {
            bool result = false;
            // Adding a parameter that is already present succeeds without creating a second raw
            // entry. The raw entry is added only when the base accepts the parameter, which it
            // limits to 24 per group.
            if (!this.dicoAddresses.ContainsKey(paramToAdd))
            {
                result = this.AddOneParameterIfPossible(paramToAdd, address);
                if (result)
                {
                    this.rawParametersValuesDic.Add(paramToAdd, 0);
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        public override bool RemoveOneParam(IParameter paramToRemove)
        {
            bool result = this.RemoveOneParamIfPossible(paramToRemove);
            if (result)
            {
                this.rawParametersValuesDic.Remove(paramToRemove);
            }

            return result;
        }

        public override void ClearAllParams()
        {
            this.Clear();
            this.rawParametersValuesDic.Clear();
        }

        ///<summary>
        /// Performs send request to the device for update parameter .
        ///</summary>
        ///<return>bool : Result of update</return>
        public override RefreshResult PerformOnUpdateStep()
        {
            RefreshResult refreshResult = RefreshResult.Success;
            if (this.addresses.Length != 0)
            {
                // Locks on the local object rather than on the protocol lock used by
                // UpdateReadGroup. It serialises only readers of this group.
                lock (this.lockObject)
                {
                    refreshResult = this.ReadParameters();
                }
            }

            return refreshResult;
        }

        public override bool Connect()
        {
            return true;
        }
        public override bool Disconnect()
        {
            return true;
        }

        /// <summary>
        /// Read Parameter from the drive
        /// </summary>
        /// <returns>Refresh result</returns>
        private RefreshResult ReadParameters()
        {
            RefreshResult result = RefreshResult.Success;
            object[] retArgs = this.protocolsManager.
                                   ExecuteCommunicationService(
                                                               "NonConsecutiveRead",
                                                               SYSTEM_DEVICE_ADD,
                                                               PORT_ID,
                                                               ACTION_ID,
                                                               this.addresses);

            // A null reply counts as a timeout. A reply that is malformed or failed reads nothing
            // and asks for a new connection, leaving the old raw values in place.
            if (retArgs != null)
            {
                result = RefreshResult.NeedReConnect;
                if (retArgs.Length == 2)
                {
                    bool ret = ((bool)retArgs[0]);
                    if (ret)
                    {
                        result = RefreshResult.Success;
                        var parametersReadResult = (object[])retArgs[1];
                        for (int i = 0; i < parametersReadResult.Length; i++)
                        {
                            var res = (object[])parametersReadResult[i];
                            if (res != null && res.Length == 2)
                            {
                                var paramReadResult = (bool)res[0];
                                // Reply item i is matched to parameters[i], so the reply order
                                // must follow the address order.
                                IParameter parameter = this.parameters[i];
                                if (paramReadResult)
                                {
                                    var rawValue = (ushort)res[1];
                                    // Important :This set in dico MUST fit to effectif parameter value to compare.
                                    // Caution: for Integer using Value attribute (like RSMI)
                                    //          Important for Enum type using FactoryValue attribute (like ATR)
                                    //          Or TUN (Integer type but with specific factorValue format)
                                    this.rawParametersValuesDic[parameter] =   rawValue;
                                }
                            }
                        }

                    }

                }
            }
            else
            {
                result = RefreshResult.TimeOut;
            }

            return result;
        }
    }
}
