/*
 * Sets or clears one boolean attribute in the device's extra-data parameters manager, found by a
 * fixed path that names a suspendDuringFCS parameter. Stop writes true and Start writes false,
 * with this instance as the source of the change. Each call looks the attribute up again, so the
 * two calls need no set order and either may be repeated.
 */
namespace Nano3DriveV1DeviceServices.Connect
{
    using System;
    using System.Windows.Forms;
    using ArchitectureLayer.Architecture.Attributes;
    using ArchitectureLayer.Services;
    using DD.SysDev.Architecture;
    using DD.SysDev.Linker;
    using Nano3DriveV1DeviceServices.Common;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Groups;
    using ParametersManager.Valorizations.Model;
    using ParametersManager.Valorizations.Parameters;
    using Ps3ParametersManager;

    /// <summary>
    /// Sets or clears the state that suspends the parameter synchronization.
    /// </summary>
    public class StopAndGoParameterSynchro
    {
        #region Constants

        /// <summary>
        /// Path relative to the extra-data parameters manager, ending at the value attribute that
        /// Stop and Start both write.
        /// </summary>
        private const string STATE = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FCSStates|PRM#suspendDuringFCS|ATB#value";
        #endregion

        #region Attributes
        private DeviceBrick deviceBrick;

        private IAttribute parameterStopAttribute;
        private readonly IParameter parameterStopParameter;

        #endregion
        #region Constructors 
        /// <summary>
        /// Constructor of the synchronization suspending helper.
        /// </summary>
        /// <param name="serviceOwner">The service owner</param>
        public StopAndGoParameterSynchro(IDeviceBrick serviceOwner)
        {
            // The owner must really be a DeviceBrick: any other IDeviceBrick makes this cast throw
            // InvalidCastException at construction.
            this.deviceBrick = (DeviceBrick)serviceOwner;
        }
        #endregion

        public void Stop()
        {
            // get the state of the drive
            parameterStopAttribute = this.deviceBrick.extraDataParametersManager.GetAttribute(STATE);
            // The lookup result is stored and used straight away, so a path that does not resolve
            // fails here rather than at construction.
            parameterStopAttribute.ChangeFrom(this, true);
        }

        public void Start()
        {
            // get the state of the drive
            parameterStopAttribute = this.deviceBrick.extraDataParametersManager.GetAttribute(STATE);
            // Same lookup and write as Stop, with false in place of true.
            parameterStopAttribute.ChangeFrom(this, false);
        }

    }
}
