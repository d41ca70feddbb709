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
    /// A group read from a model file.
    /// </summary>
    internal sealed class Group : IGroup
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <param name="path">The path of the group inside its brick.</param>
        public Group(string id, string path)
        {
            this.Id = id;
            this.Path = path;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the group.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the path of the group inside its brick.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the parameters, as declared.
        /// </summary>
        public IList<IParameter> Parameters { get; } = new List<IParameter>();

        /// <summary>
        /// Gets the sub-groups, as declared.
        /// </summary>
        public IList<Group> Groups { get; } = new List<Group>();

        #endregion

        #region Methods

        /// <summary>
        /// Finds a group among some groups and their descendants (depth first, first match).
        /// </summary>
        /// <param name="groups">The groups to search.</param>
        /// <param name="id">The id of the group.</param>
        /// <returns>The group, or null.</returns>
        public static Group Find(IEnumerable<Group> groups, string id)
        {
            foreach (Group group in groups)
            {
                Group found = group.Id == id ? group : Group.Find(group.Groups, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the parameters of the group, in the order declared.
        /// </summary>
        /// <returns>A read-only view of the parameters.</returns>
        public IList<IParameter> GetParameters()
        {
            return new List<IParameter>(this.Parameters).AsReadOnly();
        }

        /// <summary>
        /// Gets the direct sub-groups, in the order declared.
        /// </summary>
        /// <returns>The sub-groups.</returns>
        public IList<IGroup> GetGroups()
        {
            return new List<IGroup>(this.Groups).AsReadOnly();
        }

        #endregion
    }
}
