// Stand-in of the host framework: the results of the GUI library's dialog boxes.
namespace GUILibraryInterfaces.DialogBox
{
    /// <summary>
    /// The button that closed a dialog box.
    /// </summary>
    public enum DialogBoxResult
    {
        /// <summary>
        /// The user pressed OK.
        /// </summary>
        OK,

        /// <summary>
        /// The user pressed Cancel.
        /// </summary>
        Cancel
    }
}
