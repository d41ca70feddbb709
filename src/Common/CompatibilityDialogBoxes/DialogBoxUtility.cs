using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace Nano3DriveV1DeviceServices.Common.CompatibilityDialogBoxes
{
    /// <summary>
    /// This static class defines tools helping to display compatibility dialog boxes and deal with them.
    /// </summary>
    public static class DialogBoxUtility
    {
        #region DialogBoxStyle

        /// <summary>
        /// Enumeration describing possible combination of buttons that can be displayed
        /// in the Firmware Compatibility dialog box.
        /// </summary>
        public enum DialogBoxStyle
        {
            /// <summary>
            /// Displays "OK" button.
            /// </summary>
            OK,

            /// <summary>
            /// Displays "OK" and "Help" buttons.
            /// </summary>
            OKHelp,

            /// <summary>
            /// Displays "Ignore" and "Cancel" buttons.
            /// </summary>
            IgnoreCancel,

            /// <summary>
            /// Displays "Ignore", "Cancel" and "Help" buttons.
            /// </summary>
            IgnoreCancelHelp,

            /// <summary>
            /// Displays "Continue", "Ignore" and "Cancel" buttons.
            /// </summary>
            ContinueIgnoreCancel,

            /// <summary>
            /// Displays "Continue", "Ignore", "Cancel" buttons and "Help" buttons.
            /// </summary>
            ContinueIgnoreCancelHelp
        }

        #endregion

        #region DialogBoxResult

        /// <summary>
        /// Enumeration of possible results when a modal dialog box is closed, containing the
        /// different cases corresponding to the normal GUI buttons that can be displayed,
        /// in a generic way. The left to right display order is not used.
        /// </summary>
        public enum DialogBoxResult
        {
            /// <summary>
            /// A dialog box has been closed by the user clicking on the button "Cancel".
            /// </summary>
            Cancel,

            /// <summary>
            /// A dialog box has been closed by the user clicking on the button "Continue".
            /// Only used for FWC dialog box.
            /// </summary>
            Continue,

            /// <summary>
            /// A dialog box has been closed by the user clicking on the button "Ignore" in the FWC dialog box.
            /// or the button "OK" in the other dialog boxes (ie for Firmware manager).
            /// </summary>
            IgnoreOrOK,

            /// <summary>
            /// A dialog box has been closed by the user clicking on the button "Help".
            /// </summary>
            Help
        }

        #endregion
    }
}
