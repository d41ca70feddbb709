// Stand-in of the host framework: the kernel, its elements provider and its services manager.
using System.Collections.Generic;
using ArchitectureLayer.Services;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// An element of the architecture, known by its id.
    /// </summary>
    public interface IArchitectureElement
    {
        #region Properties

        /// <summary>
        /// Gets the id of the element.
        /// </summary>
        string Id { get; }

        #endregion
    }

    /// <summary>
    /// The kernel of the host: its domain, its elements and its services manager.
    /// </summary>
    public interface IKernel
    {
        #region Properties

        /// <summary>
        /// Gets the domain that the element ids begin with.
        /// </summary>
        string DomainId { get; }

        /// <summary>
        /// Gets the provider of the registered elements.
        /// </summary>
        ElementsProvider ElementsProvider { get; }

        /// <summary>
        /// Gets the services manager, which is told the errors.
        /// </summary>
        ServicesManager ServicesManager { get; }

        #endregion
    }

    /// <summary>
    /// The kernel of one domain.
    /// </summary>
    public class Kernel : IKernel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Kernel"/> class with no element.
        /// </summary>
        /// <param name="domainId">The domain that the element ids begin with.</param>
        public Kernel(string domainId)
        {
            this.DomainId = domainId;
            this.ElementsProvider = new ElementsProvider();
            this.ServicesManager = new ServicesManager();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the domain that the element ids begin with.
        /// </summary>
        public string DomainId { get; }

        /// <summary>
        /// Gets the provider of the registered elements.
        /// </summary>
        public ElementsProvider ElementsProvider { get; }

        /// <summary>
        /// Gets the services manager.
        /// </summary>
        public ServicesManager ServicesManager { get; }

        #endregion
    }

    /// <summary>
    /// Keeps the elements of the kernel by id, in the order they were added.
    /// </summary>
    public class ElementsProvider
    {
        #region Fields

        /// <summary>
        /// The ids, in the order they were added.
        /// </summary>
        private readonly List<string> ids = new List<string>();

        /// <summary>
        /// The elements by id.
        /// </summary>
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        #endregion

        #region Methods

        /// <summary>
        /// Adds an element; an element already kept under that id is replaced in its place.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="element">The element.</param>
        public void AddElement(string id, object element)
        {
            if (!this.elements.ContainsKey(id))
            {
                this.ids.Add(id);
            }

            this.elements[id] = element;
        }

        /// <summary>
        /// Tells whether an element is kept under that id.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <returns>True when the element exists.</returns>
        public bool ContainsElement(string id)
        {
            return id != null && this.elements.ContainsKey(id);
        }

        /// <summary>
        /// Gets the element kept under that id.
        /// </summary>
        /// <typeparam name="T">The expected type of the element.</typeparam>
        /// <param name="id">The id of the element.</param>
        /// <returns>The element, or default(T) when it is absent or of another type.</returns>
        public T GetElement<T>(string id)
        {
            object element;
            if (id != null && this.elements.TryGetValue(id, out element) && element is T)
            {
                return (T)element;
            }

            return default(T);
        }

        /// <summary>
        /// Gets every element of a type, in the order they were added.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <returns>The elements of that type.</returns>
        public IList<T> GetElements<T>()
        {
            List<T> result = new List<T>();
            foreach (string id in this.ids)
            {
                if (this.elements[id] is T)
                {
                    result.Add((T)this.elements[id]);
                }
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Receives the errors that the services notify and keeps them for the host.
    /// </summary>
    public class ServicesManager
    {
        #region Properties

        /// <summary>
        /// Gets the notifications received, in order.
        /// </summary>
        public IList<KeyValuePair<ErrorLevel, string>> Notifications { get; } = new List<KeyValuePair<ErrorLevel, string>>();

        #endregion

        #region Methods

        /// <summary>
        /// Notifies an error.
        /// </summary>
        /// <param name="level">The level of the error.</param>
        /// <param name="text">The text of the error.</param>
        public void NotifyError(ErrorLevel level, string text)
        {
            this.Notifications.Add(new KeyValuePair<ErrorLevel, string>(level, text));
        }

        #endregion
    }
}
