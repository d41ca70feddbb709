/*
 * Holds one scope trigger's settings as public fields of a value type; nothing here checks or
 * derives values.
 */
using System;

namespace Nano3DriveV1DeviceServices.Scope
{
    public struct Trigger 
    {
        public UInt32 TriggerLogical;
        public UInt16 TriggerModbus;
        public UInt32 TriggerPhysical;      // Physical address of trigger parameter
        public UInt32 SamplingTime;
        public UInt32 TriggerMask1;
        public UInt32 TriggerMask2;
        public UInt32 TriggerValue1;
        public UInt32 TriggerValue2;
        public UInt16 TriggerOperation;
        /// <summary>
        /// The only signed field in this struct, so the delay may be negative.
        /// </summary>
        public Int16 TriggerDelay;
        public UInt16 TriggerPositionInTable;
        public UInt16 ScopeMode;
        public UInt16 TriggerFilter; 
    }
}
