/*
 * Runs an interactive unlock of a device's two-byte COD protection value over the root device's
 * communication protocol. DoExecute reads the COD object's address from the parameters manager,
 * connects, locks the protocol, reads the current COD and stores it as the old COD value. While
 * the read value equals 1, it prompts the user for a new code, then validates, writes and reads it
 * back. The final value goes into the COD parameter, and the finally block releases the lock and
 * disconnects. Fields connected, readPassword and _CODParameterAddress carry state between these
 * steps, so _CODParameterAddress must be set before any read or write.
 */
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using GUILibraryInterfaces.DialogBox;
using Nano3DriveV1DeviceServices.Properties;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Mixed;
using System;

namespace Nano3Protection
{
    internal class Nano3ProtectionUnlock : SynchronousService
    {
        public const string _CODPath = "MDL#DeviceParameters|CFG#RAM|PRM#COD|ATB#Value";
        /// <summary>
        /// DoExecute parses this attribute's value into _CODParameterAddress, the object address
        /// used by every read and write.
        /// </summary>
        public const string _CODPathAdress = "MDL#DeviceParameters|CFG#RAM|PRM#COD|ATB#mbAddress";
        public const string _ErrorMsgCanNotReadToDevice = "{0}-{1} : can not read to the device";

        private const string SERVICE_ID = "Nano3ProtectionUnlock";
        private const string ACTION_ID = "ProtectionUnlock";

        private const string _ReadObjectCommunicationServiceId = "IocReadObject";
        private const string _WriteObjectCommunicationServiceId = "IocWriteObject";

        /// <summary>
        /// One object of two bytes, matching the two bytes that ConvertToInt reads and
        /// WritePasswordOnLine sends.
        /// </summary>
        private const byte _NbObject = 1;
        private const byte _TotalObjectsSize = 2;
        public const byte _DestinationAddress = 1;
        public const byte _PortId = 0;

        private const string _ErrorMsgCanNotConnectToDevice = "{0}-{1} : can not connect to the device";
        private const string _ErrorMsgCanNotWriteToDevice = "{0}-{1} : can not write to the device";
        private const string _ModuleNameProtectionsOnline = "Nano3Protections";

        private readonly DeviceBrick deviceBrick;
        private readonly DeviceBrick systemDevice;
        private readonly IParametersManagerPort parameterManager;
        private readonly IFunctionsProvider functionManager;

        /// <summary>
        /// Set only by IOCConnect on success and cleared in DoExecute's finally block; it decides
        /// whether the protocol lock is released.
        /// </summary>
        bool connected;
        /// <summary>
        /// Holds the last successfully read value; a failed read leaves the previous value in
        /// place.
        /// </summary>
        UInt16 readPassword;
        public UInt32 _CODParameterAddress;
        private delegate int UnlockDel(string panelId);

        public Nano3ProtectionUnlock(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            deviceBrick = (DeviceBrick)serviceOwner;
            // All protocol calls and extra data go through the topmost device, not the owning
            // brick.
            systemDevice = (DeviceBrick)GetRootDevice(deviceBrick);
            functionManager = deviceBrick.functionManager;
            parameterManager = deviceBrick.ParametersManager;
            connected = false;
        }

        protected IDeviceBrick GetRootDevice(DeviceBrick _deviceBrick)
        {
            IDeviceBrick TmpDevice = _deviceBrick;

            // The walk stops at a null parent or at a device that is its own parent, which
            // prevents an endless loop.
            while (TmpDevice.ParentDevice != null && TmpDevice.ParentDevice != TmpDevice)
            {
                TmpDevice = TmpDevice.ParentDevice;
            }
            return TmpDevice;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool protectionUnlocked = false;
            bool stop = false;
            string Message = string.Empty;
            string psw = null;
            DialogBoxResult? userAction = null;

            ParametersManager.Valorizations.Attributes.Attribute codParameterAdress = (UInt16Attribute)parameterManager.GetAttribute(_CODPathAdress);
            // Parsing happens before the try block, so a non-numeric address throws before any
            // connection is opened.
            _CODParameterAddress = UInt16.Parse(codParameterAdress.AsString());

            try
            {
                IOCConnect();

                if (connected)
                {
                    // The lock is taken only after a successful connect, which matches the finally
                    // block releasing it only when connected.
                    systemDevice.ProtocolsManager.LockProtocol();

                    // If the first read fails, the prompt loop and the COD update are skipped and
                    // protectionUnlocked stays false.
                    if (ReadPassword())
                    {
                        SaveOldCOD(readPassword);

                        // A read value of 1 is the state that triggers prompting; the loop ends
                        // once the device reports another value or the user cancels.
                        while ((readPassword == 1) && (userAction != DialogBoxResult.Cancel))
                        {
                            protectionUnlocked = true;

                            // The dialog receives the current error message and the last entered
                            // text, and returns the result at index 0 and the entered string at
                            // index 1.
                            object[] userArgs = functionManager.DisplayComplexDialogBox("UnlockProtectionServiceId", new object[] { Message, psw });
                            userAction = (DialogBoxResult)userArgs[0];
                            if (userAction == DialogBoxResult.OK)
                            {
                                psw = (string)userArgs[1];

                                if (IsValidPassword(psw))
                                {
                                    WritePassword(psw);
                                    // The return value is ignored; if this read fails,
                                    // readPassword keeps 1, so the loop prompts again with the
                                    // error message.
                                    ReadPassword();
                                }
                                else
                                {
                                    Message = Resources.pswValueNotValidError;
                                }
                            }

                            // After a write whose read-back is still 1, the error message is shown
                            // on the next prompt.
                            if (readPassword == 1)
                            {
                                Message = Resources.pswValueNotValidError;
                            }

                        }

                        Int16MixedAttribute codParameter = (Int16MixedAttribute)parameterManager.GetAttribute(_CODPath);
                        // The final read value is pushed into the COD parameter whether or not the
                        // loop ran.
                        codParameter.ChangeFrom(this, readPassword);
                        codParameter.ChangeFrom(this, readPassword);
                    }
                }
                else
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Error, Resources.ERROR_CANNOT_CONNECT);
                }
            }
            finally
            {
                if (connected)
                {
                    systemDevice.ProtocolsManager.ReleaseProtocolLock();
                    systemDevice.ProtocolsManager.Disconnect();
                    connected = false;
                }
            }

            // stop is true if no prompt was shown (failed connect, failed read, or an initial
            // value other than 1) or if the last value is above 1. For example, cancelling while
            // the value is still 1 gives stop false.
            if ((protectionUnlocked && readPassword > 1) || !protectionUnlocked)
            {
                stop = true;
            }

            return new object[] { stop };
        }

        /// <summary>
        /// Save in the second Environment COD dataPool the password we just read on the device.
        /// </summary>
        private void SaveOldCOD(UInt16 CODValue)
        {
            ParametersManager.Valorizations.Attributes.Attribute OldCOD =
                (UInt16Attribute)systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#ProtectionStates|PRM#oldCOD|ATB#value");
            // The value is stored through its string form, so 4660 is written as "4660".
            OldCOD.ChangeFromString(this, CODValue.ToString());
        }



        private bool ReadPassword()
        {
            bool success;
            // Arguments are, in order: address, object count, total size in bytes, destination,
            // port and action id.
            object[] retVal = systemDevice.ProtocolsManager.ExecuteCommunicationService(
                _ReadObjectCommunicationServiceId,
                new object[]
                            {
                                _CODParameterAddress,
                                _NbObject,
                                _TotalObjectsSize,
                                _DestinationAddress,
                                _PortId,
                                ACTION_ID
                            });

            // Success needs a two-element result whose first element is true; the second element
            // is the raw byte array.
            if (retVal == null || retVal.Length != 2 || !(bool)retVal[0])
            {
                kernel.ServicesManager.NotifyError(ErrorLevel.Error, Resources.READ_PASSWORD_FAILED);
                success = false;
            }
            else
            {
                success = true;
                byte[] value = (byte[])retVal[1];
                // Bytes are big-endian, so {0x12, 0x34} becomes 0x1234 = 4660.
                readPassword = (UInt16)ConvertToInt(value);
            }
            return success;
        }



        public bool WritePassword(string password)
        {
            bool success = true;
            bool written = false;

            // An invalid string returns false without any communication.
            success = IsValidPassword(password);

            if (success)
            {
                // IsValidPassword limits the text to four digits, so the value is at most 9999 and
                // fits a UInt16.
                ushort psw = Convert.ToUInt16(password);
                written = WritePasswordOnLine(psw);
            }

            return written;
        }

        /// <summary>
        /// Write new password on Object.
        /// </summary>
        private bool WritePasswordOnLine(UInt16 Password)
        {
            bool commandPassed = false;
            // The high byte is sent first, mirroring ConvertToInt; for example 1234 = 0x04D2 is
            // sent as {0x04, 0xD2}.
            byte MSB = GetMostSignificantByte(Password);
            byte LSB = GetLeastSignificantByte(Password);

            object[] obj = systemDevice.ProtocolsManager.ExecuteCommunicationService(
                _WriteObjectCommunicationServiceId,
                new object[]
                            {
                                _CODParameterAddress,
                                _NbObject,
                                new byte[] { MSB, LSB },
                                _DestinationAddress,
                                _PortId,
                                ACTION_ID
                            });

            if (obj != null)
            {
                // The result is true only for a two-element reply whose first element is true;
                // anything else leaves false.
                if (obj.Length == 2 && (bool)obj[0])
                {
                    commandPassed = (bool)obj[0];
                }
            }

            return commandPassed;
        }

        /// <summary>
        /// On success it returns the byte at index 1 and sets connected; otherwise it returns 0 and
        /// leaves connected unchanged.
        /// </summary>
        public byte IOCConnect()
        {
            byte retVal = 0;

            Object[] obj = systemDevice.ProtocolsManager.Connect();

            if (obj != null && obj.Length > 1)
            {
                if ((bool)obj[0])
                {
                    retVal = (byte)obj[1];
                    connected = true;
                }
            }
            else
            {
                retVal = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Convert Msb and Lsb of a code to Int format.
        /// </summary>
        public int ConvertToInt(byte[] inTwoBytePassword)
        {
            // At least two bytes are required; a shorter array throws IndexOutOfRangeException.
            int msb = inTwoBytePassword[0];
            int lsb = inTwoBytePassword[1];

            msb = msb << 8;

            return msb + lsb;
        }

        /// <summary>
        /// Get the Lsb of the code (last 8 bits).
        /// </summary>
        private byte GetLeastSignificantByte(UInt16 code)
        {
            return (byte)(code & 0xFF);
        }

        /// <summary>
        /// Get the Msb of the code (first 8 bits).
        /// </summary>
        private byte GetMostSignificantByte(UInt16 code)
        {
            return (byte)(code >> 8);
        }

        /// <summary>
        /// Test the validity of a password (string) to write into the drive.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            bool valid = true;

            // Accepts one to four ASCII digits whose numeric value is above 1, so "0001" and "1"
            // are rejected, "12a" fails the digit check, and "9999" passes.
            if (string.IsNullOrEmpty(password) || password.Length > 4)
            {
                valid = false;
            }
            else
            {
                foreach (char c in password)
                {
                    if ((c < '0') || (c > '9'))
                    {
                        if (valid)
                            valid = false;
                    }
                }
            }

            if (valid)
            {
                // With at most four digits, the parse cannot exceed 9999 and cannot fail here.
                if (UInt16.Parse(password) <= 1)
                {
                    valid = false;
                }
            }
            return valid;
        }
    }
}
