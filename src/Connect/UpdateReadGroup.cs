/*
 * Reads a group of up to 24 drive parameters with one NonConsecutiveRead request and writes each
 * word that was read successfully into its parameter. PerformOnUpdateStep skips empty groups.
 * ReadParameters holds the protocols manager lock for the whole request, releases it in a finally
 * block, and matches the reply to parameters by position. Add, remove and clear only forward to
 * the base group bookkeeping, and Connect and Disconnect just return true, so opening the
 * connection is not part of this group.
 */
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Connect
{
    /// <summary>
    /// Polling group whose step result is Success, TimeOut for a null reply, or NeedReConnect for a
    /// malformed or failed reply.
    /// </summary>
    internal class UpdateReadGroup : UpdateGroup
    {
        // Altivar serial port address
        private const byte SYSTEM_DEVICE_ADD = 0x01;

        // Port id
        private const byte PORT_ID = 0;

        // max param in one group.
        private const int MAX_PARAM_IN_GROUP = 24;

        // Modbus action name
        private const string ACTION_ID = "ParametersSynchro";

        /// <summary>
        /// Passes the 24-parameter cap to the base constructor together with the protocols manager
        /// and the owner brick.
        /// </summary>
        public UpdateReadGroup(IProtocolsManagerPort protocolsManager, IDeviceBrick changeOwner)
            : base(MAX_PARAM_IN_GROUP, protocolsManager, changeOwner)
        {
        }

        /// <summary>
        /// Returns the base result unchanged; false means the parameter was not added to this
        /// group.
        /// </summary>
        public override bool AddOneParam(IParameter paramToAdd, ushort address)
        {
            return this.AddOneParameterIfPossible(paramToAdd, address);
        }

        public override bool RemoveOneParam(IParameter paramToRemove)
        {
            bool result = this.RemoveOneParamIfPossible(paramToRemove);
            return result;
        }

        public override void ClearAllParams()
        {
            this.Clear();
        }

        ///<summary>
        /// Performs send request to the device for update parameter .
        ///</summary>
        ///<return>bool : Result of update</return>
        public override RefreshResult PerformOnUpdateStep()
        {
            // An empty address list returns Success at once, so an empty group never sends a
            // request.
            RefreshResult refreshResult = RefreshResult.Success;
            if (this.addresses.Length != 0)
            {
                refreshResult = this.ReadParameters();
            }

            return refreshResult;
        }

        /// <summary>
        /// Returns true without any I/O; the read uses the protocols manager connection as it
        /// already is.
        /// </summary>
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
            // If the lock cannot be taken, nothing is read and the initial Success is returned.
            if(protocolsManager.LockProtocol())
            {
                try
                {
                    object[] retArgs = this.protocolsManager.
                                           ExecuteCommunicationService(
                                                                       "NonConsecutiveRead",
                                                                       SYSTEM_DEVICE_ADD,
                                                                       PORT_ID,
                                                                       ACTION_ID,
                                                                       this.addresses);
                    // A null reply is reported as TimeOut in the else branch below, while any
                    // non-null reply starts out as NeedReConnect.
                    if (retArgs != null)
                    {
                        // A reply of another shape or with a cleared success flag reads nothing.
                        result = RefreshResult.NeedReConnect;
                        if (retArgs.Length == 2)
                        {
                            bool ret = (bool)retArgs[0];
                            if (ret)
                            {
                                result = RefreshResult.Success;
                                // The second element holds one {success flag, ushort value} pair
                                // per requested address, in request order.
                                var parametersReadResult = (object[])retArgs[1];
                                for (int i = 0; i < parametersReadResult.Length; i++)
                                {
                                    var res = (object[])parametersReadResult[i];
                                    if (res != null && res.Length == 2)
                                    {
                                        var paramReadResult = (bool)res[0];
                                        // Entry i is applied to this.parameters[i], so the reply
                                        // must list results in the order of this.addresses; a null
                                        // or wrongly sized entry is skipped and that parameter
                                        // keeps its value.
                                        IParameter parameter = this.parameters[i];
                                        if (paramReadResult)
                                        {
                                            var value = (ushort)res[1];
                                            // Only entries whose own flag is true change a value.
                                            // For example, reply {true, [[true, 5], [false, 0]]}
                                            // sets the first parameter to 5, leaves the second as
                                            // it was, and the step still returns Success.
                                            this.ChangeParamValue(parameter, value);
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
                }
                finally
                {
                    // Released in finally, so an exception from the service or a bad cast does not
                    // leave the protocol locked.
                    this.protocolsManager.ReleaseProtocolLock();
                }
            }


            return result;
        }
    }
}
