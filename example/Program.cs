// The host's part: reads one command a line from standard input and prints what the plug-in does.
namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using DD.SysDev.Architecture;
    using DD.SysDev.Linker;
    using GUILibraryInterfaces.DialogBox;
    using Nano3DriveV1DeviceServices.DataToPrint;
    using ParametersManager.Valorizations.Attributes;

    /// <summary>
    /// The example's entry: the commands of the README, one a line.
    /// </summary>
    public static class Program
    {
        #region Methods

        /// <summary>
        /// Runs the commands read from standard input.
        /// </summary>
        public static void Main()
        {
            Host host = new Host();
            Console.WriteLine("domain: " + host.Kernel.DomainId);
            // These counters hold how many notifications and dialogs were already printed, so each
            // command prints only what it added.
            int errors = 0;
            int dialogs = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so repeated spaces act as one and a line of only
                // spaces gives no words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                // A failing command prints its exception and the loop goes on, and the dialogs and
                // notifications it raised before failing are still printed below.
                try
                {
                    Console.WriteLine(Execute(host, words));
                }
                catch (Exception exception)
                {
                    Console.WriteLine("exception: " + exception);
                }

                // Skip(dialogs) leaves only the dialogs shown since the previous command.
                foreach (KeyValuePair<string, object[]> shown in host.Functions.Shown.Skip(dialogs))
                {
                    Console.WriteLine("dialog: " + shown.Key + " " + Format(shown.Value));
                }

                foreach (KeyValuePair<ArchitectureLayer.Services.ErrorLevel, string> error in host.Kernel.ServicesManager.Notifications.Skip(errors))
                {
                    Console.WriteLine("error " + error.Key + ": " + error.Value);
                }

                // The counts are taken after printing, so the next command starts from what has
                // now been shown.
                dialogs = host.Functions.Shown.Count;
                errors = host.Kernel.ServicesManager.Notifications.Count;
            }
        }

        /// <summary>
        /// Executes one command and gives the text to print.
        /// </summary>
        public static string Execute(Host host, string[] words)
        {
            // The words from the third on, joined by single spaces; "set P a   b" gives "a b".
            string rest = string.Join(" ", words.Skip(2));
            switch (words[0])
            {
                case "online":
                    return Format(host.Link.Connect());
                case "run":
                    // Words that start with "MDL#" become elements of the drive's parameters
                    // model, and every other word is passed on as a string.
                    object[] arguments = words.Skip(2).Select(w => w.StartsWith("MDL#") ? host.Device.ParametersManager.GetElement(w) : w).ToArray();
                    // A service the system device has takes precedence; any other name goes to the
                    // drive device, where Host puts every service except AfterSynchroDriveV1.
                    IDeviceBrick owner = host.SystemDevice.SynchronousServiceExists(words[1]) ? (IDeviceBrick)host.SystemDevice : host.Device;
                    return Format(owner.ExecuteSynchronousDeviceService(words[1], arguments));
                case "get":
                    IAttribute attribute = ElementPath.GetAttribute(words[1], host.Kernel);
                    return attribute == null ? "no such attribute" : attribute.AsString();
                case "set":
                    ((ParametersManager.Valorizations.Attributes.Attribute)ElementPath.GetAttribute(words[1], host.Kernel)).ChangeFromString(host, rest);
                    return ElementPath.GetAttribute(words[1], host.Kernel).AsString();
                case "print":
                    return string.Join(Environment.NewLine, new PrintParametersDriveV1(host.Device).GetTable(words[1]).Select(row => string.Join(" | ", row)));
                case "answer":
                    // The result is parsed from its enum name, and the text is passed only when
                    // more than two words were given, else null.
                    host.Functions.QueueAnswer((DialogBoxResult)Enum.Parse(typeof(DialogBoxResult), words[1]), words.Length > 2 ? rest : null);
                    return "queued";
                case "drive":
                    return ExecuteOnDrive(host, words);
                default:
                    return "unknown command: " + words[0];
            }
        }

        /// <summary>
        /// Executes one of the drive's commands.
        /// </summary>
        private static string ExecuteOnDrive(Host host, string[] words)
        {
            Stubs.Drive.Drive drive = host.Drive;
            // "drive" alone gives the empty string, which prints the whole state of the drive.
            string what = words.Length > 1 ? words[1] : string.Empty;
            switch (what)
            {
                case "":
                    // Registers print in address order; file ids print as 8 hex digits and their
                    // bytes as hex with no separators.
                    return "registers " + string.Join(" ", drive.Registers.OrderBy(r => r.Key).Select(r => r.Key + "=" + r.Value))
                        + Environment.NewLine + "command " + drive.LastCommand + " speed " + drive.LastSpeed + " lockId " + drive.LastLockId
                        + Environment.NewLine + "code " + drive.Code + (drive.Locked ? " locked" : " unlocked") + " status " + drive.Status + " online " + drive.Online + " system " + (drive.SystemOpen ? "open" : "closed")
                        + Environment.NewLine + "files " + string.Join(" ", drive.Files.Select(f => f.Key.ToString("X8") + "=" + BitConverter.ToString(f.Value).Replace("-", string.Empty)));
                case "status":
                    drive.StatusBits = (uint)Number(words[2]);
                    return "status " + drive.Status;
                case "firmware":
                    drive.FirmwareWord = (ushort)Number(words[2]);
                    return "firmware " + drive.FirmwareWord;
                case "code":
                    drive.SetCode((ushort)Number(words[2]));
                    return "code " + drive.Code;
                case "file":
                    // The file id is hex with no prefix, so "2" names file 2.
                    uint fileId = uint.Parse(words[2], NumberStyles.HexNumber);
                    if (words.Length > 3)
                    {
                        // Each pair of hex digits gives one byte: "0A0B" gives { 0x0A, 0x0B }, and
                        // an odd last digit is dropped because the length is halved.
                        drive.Files[fileId] = Enumerable.Range(0, words[3].Length / 2).Select(i => Convert.ToByte(words[3].Substring(i * 2, 2), 16)).ToArray();
                    }

                    return drive.Files.ContainsKey(fileId) ? BitConverter.ToString(drive.Files[fileId]).Replace("-", string.Empty) : "no such file";
                case "offline":
                case "online":
                    drive.Online = what == "online";
                    return "online " + drive.Online;
                default:
                    // Any other word is a register address: with a value it is written first, and
                    // the register is then read back.
                    ushort address = (ushort)Number(what);
                    if (words.Length > 2)
                    {
                        drive.WriteRegister(address, (ushort)Number(words[2]));
                    }

                    return drive.ReadRegister(address).ToString();
            }
        }

        /// <summary>
        /// Reads a decimal or 0x-prefixed hexadecimal number.
        /// </summary>
        private static long Number(string text)
        {
            // Only a lowercase "0x" prefix selects hex: "0x1200" gives 4608, while "4660" is read
            // as decimal 4660.
            return text.StartsWith("0x") ? long.Parse(text.Substring(2), NumberStyles.HexNumber) : long.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a result, arrays in braces.
        /// </summary>
        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }

            // Arrays are formatted item by item through this method, so nested arrays nest:
            // object[] { true, new byte[] { 1, 2 } } gives "{True, {1, 2}}".
            if (value is Array && !(value is string))
            {
                return "{" + string.Join(", ", ((Array)value).Cast<object>().Select(Format)) + "}";
            }

            return value.ToString();
        }

        #endregion
    }
}
