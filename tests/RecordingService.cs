namespace Nano3DriveV1DeviceServices.Tests
{
    using ArchitectureLayer.Services;

    /// <summary>
    /// A service of another device that the plug-in's services call by id: it counts its calls and answers
    /// a given result.
    /// </summary>
    internal class RecordingService : SynchronousService
    {
        #region Fields

        /// <summary>
        /// The result answered to every call.
        /// </summary>
        private readonly object[] result;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordingService"/> class.
        /// </summary>
        public RecordingService(string id, IServiceOwner owner, object[] result)
            : base(id, owner)
        {
            this.result = result;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of calls.
        /// </summary>
        public int Calls { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Counts the call and answers the given result.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            this.Calls++;
            return this.result;
        }

        #endregion
    }
}
