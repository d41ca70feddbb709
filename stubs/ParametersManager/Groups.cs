// Stand-in of the host framework: the groups of a parameter model.
using System.Collections.Generic;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Groups
{
    /// <summary>
    /// A group: parameters (its own or a configuration's) and sub-groups.
    /// </summary>
    public interface IGroup
    {
        #region Properties

        /// <summary>
        /// Gets the id of the group.
        /// </summary>
        string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the parameters of the group, in the order declared.
        /// </summary>
        /// <returns>The parameters.</returns>
        IList<IParameter> GetParameters();

        /// <summary>
        /// Gets the direct sub-groups, in the order declared.
        /// </summary>
        /// <returns>The sub-groups.</returns>
        IList<IGroup> GetGroups();

        #endregion
    }

    /// <summary>
    /// A group read from a model file (its children are its sub-groups).
    /// </summary>
    internal sealed class Group : ParameterHolder<Group>, IGroup
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <param name="path">The path of the group inside its brick.</param>
        public Group(string id, string path)
            : base(id, path)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the direct sub-groups, in the order declared.
        /// </summary>
        /// <returns>The sub-groups.</returns>
        public IList<IGroup> GetGroups()
        {
            return new List<IGroup>(this.Children).AsReadOnly();
        }

        #endregion
    }
}
