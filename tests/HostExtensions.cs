namespace Nano3DriveV1DeviceServices.Tests
{
    using System.Linq;
    using Example;
    using ParametersManager.Valorizations.Attributes;

    /// <summary>
    /// Shortcuts of the tests over the example's wiring.
    /// </summary>
    internal static class HostExtensions
    {
        /// <summary>
        /// An attribute of the Environment model ("CFG#…|PRM#…|ATB#…").
        /// </summary>
        public static IAttribute Environment(this Host host, string path)
        {
            return host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|" + path);
        }

        /// <summary>
        /// An attribute of the drive's model ("CFG#…|PRM#…|ATB#…").
        /// </summary>
        public static IAttribute Drive(this Host host, string path)
        {
            return host.Device.ParametersManager.GetAttribute("MDL#DeviceParameters|" + path);
        }

        /// <summary>
        /// Changes an attribute from text, as the example's set does.
        /// </summary>
        public static void Set(this IAttribute attribute, string text)
        {
            attribute.ChangeFromString(typeof(HostExtensions), text);
        }

        /// <summary>
        /// Executes a service on the device that holds it.
        /// </summary>
        public static object[] Run(this Host host, string serviceId, params object[] arguments)
        {
            return host.SystemDevice.SynchronousServiceExists(serviceId)
                ? host.SystemDevice.ExecuteSynchronousDeviceService(serviceId, arguments)
                : host.Device.ExecuteSynchronousDeviceService(serviceId, arguments);
        }

        /// <summary>
        /// The texts the kernel was told.
        /// </summary>
        public static string[] Errors(this Host host)
        {
            return host.Kernel.ServicesManager.Notifications.Select(n => n.Value).ToArray();
        }

        /// <summary>
        /// The ids of the dialogs shown.
        /// </summary>
        public static string[] Dialogs(this Host host)
        {
            return host.Functions.Shown.Select(s => s.Key).ToArray();
        }
    }
}
