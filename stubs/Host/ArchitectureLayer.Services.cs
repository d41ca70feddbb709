// Stand-in of the host framework: the services layer (service owner, error levels, synchronous service).
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Services
{
    /// <summary>
    /// An owner of services, which knows its kernel.
    /// </summary>
    public interface IServiceOwner
    {
        #region Properties

        /// <summary>
        /// Gets the kernel of the owner.
        /// </summary>
        IKernel Kernel { get; }

        #endregion
    }

    /// <summary>
    /// The levels of the errors notified to the services manager.
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// An error (upper-case spelling).
        /// </summary>
        ERROR,

        /// <summary>
        /// An error.
        /// </summary>
        Error,

        /// <summary>
        /// An important message.
        /// </summary>
        Important,

        /// <summary>
        /// A warning.
        /// </summary>
        Warning,

        /// <summary>
        /// A behaviour message.
        /// </summary>
        Behaviour,

        /// <summary>
        /// An error of the kernel.
        /// </summary>
        KERNEL_ERROR,

        /// <summary>
        /// A success reported with a low importance.
        /// </summary>
        KERNEL_811_SUCCESS_LOW_POWER
    }

    /// <summary>
    /// A service that the host executes synchronously.
    /// </summary>
    public abstract class SynchronousService
    {
        #region Fields

        /// <summary>
        /// The kernel of the owner.
        /// </summary>
        protected IKernel kernel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronousService"/> class.
        /// </summary>
        /// <param name="id">The id of the service.</param>
        /// <param name="owner">The owner of the service.</param>
        protected SynchronousService(string id, IServiceOwner owner)
        {
            this.Id = id;
            this.kernel = owner.Kernel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the service.
        /// </summary>
        public string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Called before the execution; the execution is skipped when it answers false.
        /// </summary>
        /// <returns>True to execute.</returns>
        public virtual bool BeforeExecute()
        {
            return true;
        }

        /// <summary>
        /// Called after every execution, even a skipped or failed one.
        /// </summary>
        public virtual void EndExecute()
        {
        }

        /// <summary>
        /// Executes the service as the host does: BeforeExecute, DoExecute, then EndExecute.
        /// </summary>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The result of DoExecute, or null when BeforeExecute answered false.</returns>
        public object[] Execute(params object[] arguments)
        {
            object[] result = null;
            try
            {
                if (this.BeforeExecute())
                {
                    result = this.DoExecute(arguments);
                }
            }
            finally
            {
                this.EndExecute();
            }

            return result;
        }

        /// <summary>
        /// Does the work of the service.
        /// </summary>
        /// <param name="arguments">The arguments of the service.</param>
        /// <returns>The result of the service.</returns>
        protected abstract object[] DoExecute(params object[] arguments);

        #endregion
    }
}
