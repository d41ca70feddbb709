// Stand-in of the host framework: the functions manager that shows the dialog boxes.
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using GUILibraryInterfaces.DialogBox;

namespace DD.FM.Architecture
{
    /// <summary>
    /// Shows the dialog boxes of the host.
    /// </summary>
    public interface IFunctionsProvider
    {
        #region Methods

        /// <summary>
        /// Shows a dialog box and waits for the user.
        /// </summary>
        /// <param name="panelId">The id of the panel.</param>
        /// <param name="userData">The data shown in the panel.</param>
        /// <returns>{ DialogBoxResult, string text }.</returns>
        object[] DisplayComplexDialogBox(string panelId, params object[] userData);

        #endregion
    }

    /// <summary>
    /// Keeps the dialog boxes shown and answers them with the answers the user queued.
    /// </summary>
    public class FunctionsManagerBrick : IFunctionsProvider, IArchitectureElement
    {
        #region Fields

        /// <summary>
        /// The answers queued by the user.
        /// </summary>
        private readonly Queue<KeyValuePair<DialogBoxResult, string>> answers = new Queue<KeyValuePair<DialogBoxResult, string>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionsManagerBrick"/> class.
        /// </summary>
        /// <param name="id">The id of the brick.</param>
        public FunctionsManagerBrick(string id)
        {
            this.Id = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the brick.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the dialog boxes shown (panel id and data), in order.
        /// </summary>
        public IList<KeyValuePair<string, object[]>> Shown { get; } = new List<KeyValuePair<string, object[]>>();

        #endregion

        #region Methods

        /// <summary>
        /// Queues the answer of a coming dialog box.
        /// </summary>
        /// <param name="result">The button the user presses.</param>
        /// <param name="text">The text the user types, or null.</param>
        public void QueueAnswer(DialogBoxResult result, string text)
        {
            this.answers.Enqueue(new KeyValuePair<DialogBoxResult, string>(result, text));
        }

        /// <summary>
        /// Shows a dialog box and answers with the next queued answer.
        /// </summary>
        /// <param name="panelId">The id of the panel.</param>
        /// <param name="userData">The data shown in the panel.</param>
        /// <returns>{ DialogBoxResult, string text }; { Cancel, null } when no answer is queued.</returns>
        public object[] DisplayComplexDialogBox(string panelId, params object[] userData)
        {
            this.Shown.Add(new KeyValuePair<string, object[]>(panelId, userData));
            if (this.answers.Count == 0)
            {
                return new object[] { DialogBoxResult.Cancel, null };
            }

            KeyValuePair<DialogBoxResult, string> answer = this.answers.Dequeue();
            return new object[] { answer.Key, answer.Value };
        }

        /// <summary>
        /// Shows a dialog box without border; answers as <see cref="DisplayComplexDialogBox"/>.
        /// </summary>
        /// <param name="panelId">The id of the panel.</param>
        /// <param name="userData">The data shown in the panel.</param>
        /// <returns>{ DialogBoxResult, string text }; { Cancel, null } when no answer is queued.</returns>
        public object[] DisplayComplexDialogBoxNoBorder(string panelId, params object[] userData)
        {
            return this.DisplayComplexDialogBox(panelId, userData);
        }

        #endregion
    }
}
