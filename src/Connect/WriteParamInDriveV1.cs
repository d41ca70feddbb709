using System;
using System.Linq;
using System.Text;

// Generic Device Framework
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

// Generic Device Manager
using DD.SysDev.Architecture;
using DD.ProtMgr.Architecture;
using DD.DEV;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.ParameterData;
using ParametersManager.Valorizations.Attributes.Enum;
using System.Threading;



namespace Nano3DriveV1DeviceServices.Connect
{
     /// <summary>
     /// Registered as the default service through the framework's DefaultService attribute; the
     /// write path runs only while the system reports a synchronized state.
     /// </summary>
     [DefaultService(true)]
    /// <summary>
    /// Synchronous Service for a parameter which as to be synchronized
    /// </summary>
    public class WriteParamInDriveV1 : SynchronousService
    {
        private const string IOC_ADDRESS_ATTRIBUTE = "mbAddress";
        private const string SERVICE_ID = "WriteSynchronizedParameter";
        private const string ACTION_ID = "WriteSynchronizedParameter";

        private const string _ActionId = "ReadEEPS";

        private const byte _TotalObjectsSize = 2;
        public const uint _EEPSParameterAddress = 1506;
        public const uint _ETIParameterAddress = 3206;
        public const uint _ADCParameterAddress = 10401;
        public const uint _ADCParameterContinuousValue = 2;

        private const string _ReadObjectCommunicationServiceId = "IocReadObject";

        //Path to CMI parameters
        private const string CMI_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CMI";
        private const string FLO_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#FLO";

        //parameter for IOC communication
        private const byte NumberOfObjects = 1;
        private const byte PortId = 0;

        private const string serviceRunningPath = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#ServiceRunning|ATB#value";

        private object lockObj = new object();

        private readonly IDeviceBrick device;
        private readonly Nano3DriveV1DeviceServices.Common.IOCConnection iocConnection;
        private IParameter CMI_Param;
        private IParameter FLO_Param;
        private uint CMIaddress;
        private uint FLOaddress;
        private readonly IProtocolsManagerPort protocolsManager;
        private readonly SystemDeviceBrick systemDevice;
        private IAttribute serviceRunning;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="associatedDevice">Associated Device Brick</param>
        public WriteParamInDriveV1(IDeviceBrick associatedDevice)
            : base(SERVICE_ID, associatedDevice)
        {
            // The device and its root system device are resolved once here; GetSystemDevice casts
            // the root, so the top of the parent chain must be a SystemDeviceBrick or the
            // constructor throws.
            device = associatedDevice;
            systemDevice = GetSystemDevice(device);
            protocolsManager = device.ProtocolsManager;

            iocConnection = new Nano3DriveV1DeviceServices.Common.IOCConnection(device, protocolsManager);

            // CMI and FLO must exist in the parameter tree and carry an mbAddress attribute; a
            // missing element or attribute makes the cast or GetAttribute call fail before any
            // write.
            CMI_Param = device.ParametersManager.GetElement(CMI_PARAMETER_PATH) as IParameter;
            // The first two bytes of the attribute are read as a 16-bit address in machine byte
            // order, then widened to uint for the IOC write call.
            CMIaddress = System.BitConverter.ToUInt16(CMI_Param.GetAttribute(IOC_ADDRESS_ATTRIBUTE).AsBytes(),0);
            FLO_Param = device.ParametersManager.GetElement(FLO_PARAMETER_PATH) as IParameter;
            FLOaddress = System.BitConverter.ToUInt16(FLO_Param.GetAttribute(IOC_ADDRESS_ATTRIBUTE).AsBytes(), 0);
        }

        /// <summary>
        /// Get System device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static SystemDeviceBrick GetSystemDevice(IDeviceBrick device)
        {
            IDeviceBrick deviceBrick;

            // The loop body is empty on purpose: the for header itself walks ParentDevice until it
            // reaches the element with no parent.
            for (deviceBrick = device; deviceBrick.ParentDevice != null; deviceBrick = deviceBrick.ParentDevice)
            {
                /* Nothing to do in this loop */
            }

            return (SystemDeviceBrick)deviceBrick;
        }

        /// <summary>
        /// Executes the action
        /// Write the given parameter in synchronized state
        /// </summary>
        /// <param name="arguments" >
        /// 1st item : parameter to download.
        /// The call to DoExecute answers a failure if the argument is not a parameter
        /// </param>
        /// <returns>true if the write is a success</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // The same lockObj is taken again inside WriteParameter; Monitor locks are re-entrant
            // for the owning thread, so the nested lock does not deadlock.
            lock (lockObj)
            {
                try
                {
                    // Reset runs before anything else so the returned OperationResult only
                    // reflects this call.
                    iocConnection.Reset();
                    // The synchronized flag is read from the system device's extra data; any value
                    // other than "YES" skips the write and returns the failure left by Reset.
                    EnumAttribute<uint> SynchronizationState = (EnumAttribute<uint>)systemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#Synchronized|ATB#value");
                    // we can't write parameters if we are synchronizing
                    if (SynchronizationState.AsString() == "YES")
                    {
                        // A non-parameter argument gives null here, and the next line then throws;
                        // the empty catch swallows that, so callers see the failure left by Reset
                        // rather than an exception.
                        IParameter parameterToDownload = arguments[0] as IParameter;
                        UInt16Attribute ioc = parameterToDownload.GetAttribute(IOC_ADDRESS_ATTRIBUTE) as UInt16Attribute;
                        if (ioc != null)
                        {
                            ushort iocAddress = ioc.Value;
                            // An address of zero is treated as "not on the bus" and nothing is
                            // sent, leaving OperationResult as left by Reset.
                            if (iocAddress != 0)
                            {
                                iocConnection.DestinationAddress = 1; // One
                                    DownloadOneParameter(parameterToDownload, iocAddress);
                            }
                        }
                        else
                        {
                            // A parameter without a 16-bit IOC address is reported as a success so
                            // that it does not block synchronization.
                            iocConnection.OperationResult[0] = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Returned inside the lock, so the result array is read before another caller can
                // reset it.
                return iocConnection.OperationResult;
            }
        }

        public bool SaveToEEPROM()
        {
            bool successWrite = false;
            // Fixed value written to CMI after each write; it is what persists the written value
            // to EEPROM, and its bytes are sent in this order.
            byte[] dataToWrite = new byte[] { 0, 2 };            
            byte destinationAddress = iocConnection.DestinationAddress;

            object[] objWriteCmiParam = protocolsManager.ExecuteCommunicationService("IocWriteObject",
                new object[] { CMIaddress,
                       NumberOfObjects, dataToWrite, destinationAddress, PortId, ACTION_ID });

            // A null reply from the protocol manager is reported as a failed save.
            if (objWriteCmiParam != null)
            {
                successWrite = (bool)objWriteCmiParam[0];
            }

            return successWrite;
        }

        

        /// <summary>
        /// Download One parameter to the drive
        /// </summary>
        /// <param name="parameterToDownload">The Path of the parameter to download</param>
        /// <param name="iocAddress">the ioc address of the parameter</param>
        private void DownloadOneParameter(IParameter parameterToDownload, ushort iocAddress)
        {
            ParameterData parameterData = new ParameterData(iocAddress);
            parameterData.ValueFromAttribute(parameterToDownload.GetAttribute("Value"));
            WriteParameter(parameterData);
        }

        /// <summary>
        /// Delegate called to write a parameter
        /// </summary>
        /// <param name="parameterData">Data of the parameter we have to write</param>
        private void WriteParameter(ParameterData parameterData)
        {                   
            // GetBytes uses machine byte order, little-endian on Windows; the reverse puts the
            // most significant byte first on the wire. For example a 32-bit value of 0x00000105 is
            // sent as 00 00 01 05.
            byte[] dataToWrite = System.BitConverter.GetBytes(parameterData.Value);
            Array.Reverse(dataToWrite);
            byte destinationAddress = iocConnection.DestinationAddress;

            // A protocol already in timeout is not retried; the write is silently skipped and
            // parameterData.Success is left unset.
            if (!protocolsManager.IsInTimeout())
            {
                // The protocol lock is held across the write and the EEPROM save so no other
                // service interleaves frames between them.
                if (protocolsManager.LockProtocol())
                {
                    try
                    {
                        Thread.Sleep(1);
                        lock (lockObj)
                        {
                            object[] objWriteParam = protocolsManager.ExecuteCommunicationService("IocWriteObject",
                               new object[] { parameterData.ParameterAddress ,
                                       NumberOfObjects,
                                       dataToWrite, destinationAddress, PortId,
                                       ACTION_ID });

                            bool success = iocConnection.CheckError(objWriteParam, "Write parameter at " + parameterData.ParameterAddress + " failed");

                            // No user error is raised when the failure comes from a timeout, since
                            // that state is already reported elsewhere.
                            if (!success && !protocolsManager.IsInTimeout())
                            {
                                kernel.ServicesManager.NotifyError(ErrorLevel.Important, Properties.Resources.CANNOT_WRITE_SYNCHRONIZED);
                            }
                            parameterData.Success = success;

                            // The EEPROM save runs even when the write failed, and its result is
                            // ignored.
                            SaveToEEPROM();
                        }
                    }
                    finally
                    {
                        // Released in finally so an exception in the write or the save never
                        // leaves the protocol locked.
                        protocolsManager.ReleaseProtocolLock();
                    }
                }
            }
        }
    }
}
