// Stand-in of the host framework: the parameter model (its configurations, groups and files).
using System.Collections.Generic;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;

namespace ParametersManager.Valorizations.Model
{
    /// <summary>
    /// A parameter model: configurations, groups and the model's files.
    /// </summary>
    public interface IModel
    {
        #region Properties

        /// <summary>
        /// Gets the id of the model.
        /// </summary>
        string Id { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration at any depth (depth first, first match).
        /// </summary>
        /// <param name="id">The id of the configuration.</param>
        /// <returns>The configuration, or null.</returns>
        IConfiguration GetConfiguration(string id);

        /// <summary>
        /// Gets a group at any depth (depth first, first match).
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <returns>The group, or null.</returns>
        IGroup GetGroup(string id);

        /// <summary>
        /// Tells whether the model holds a file.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <returns>True when the file exists.</returns>
        bool FileExists(string fileId, string version);

        /// <summary>
        /// Gets a copy of the content of a file.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <returns>The content, or null when the file is absent.</returns>
        byte[] GetFileContent(string fileId, string version);

        /// <summary>
        /// Adds or replaces a file.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <param name="content">The content.</param>
        /// <returns>True.</returns>
        bool SetFileContent(string fileId, string version, byte[] content);

        #endregion
    }

    /// <summary>
    /// The model read from a model file.
    /// </summary>
    internal sealed class ParameterModel : IModel
    {
        #region Fields

        /// <summary>
        /// The files by "fileId|version".
        /// </summary>
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterModel"/> class, empty.
        /// </summary>
        /// <param name="id">The id of the model.</param>
        public ParameterModel(string id)
        {
            this.Id = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the model.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the path of the model inside its brick.
        /// </summary>
        public string Path
        {
            get { return "MDL#" + this.Id; }
        }

        /// <summary>
        /// Gets the top configurations, as declared.
        /// </summary>
        public IList<Configuration> Configurations { get; } = new List<Configuration>();

        /// <summary>
        /// Gets the top groups, as declared.
        /// </summary>
        public IList<Group> Groups { get; } = new List<Group>();

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration at any depth (depth first, first match).
        /// </summary>
        /// <param name="id">The id of the configuration.</param>
        /// <returns>The configuration, or null.</returns>
        public IConfiguration GetConfiguration(string id)
        {
            return Configuration.Find(this.Configurations, id);
        }

        /// <summary>
        /// Gets a group at any depth (depth first, first match).
        /// </summary>
        /// <param name="id">The id of the group.</param>
        /// <returns>The group, or null.</returns>
        public IGroup GetGroup(string id)
        {
            return Group.Find(this.Groups, id);
        }

        /// <summary>
        /// Tells whether the model holds a file.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <returns>True when the file exists.</returns>
        public bool FileExists(string fileId, string version)
        {
            return this.files.ContainsKey(fileId + "|" + version);
        }

        /// <summary>
        /// Gets a copy of the content of a file.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <returns>The content, or null when the file is absent.</returns>
        public byte[] GetFileContent(string fileId, string version)
        {
            byte[] content;
            return this.files.TryGetValue(fileId + "|" + version, out content) ? (byte[])content.Clone() : null;
        }

        /// <summary>
        /// Adds or replaces a file (a copy of the content is kept).
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="version">The version of the file.</param>
        /// <param name="content">The content.</param>
        /// <returns>True.</returns>
        public bool SetFileContent(string fileId, string version, byte[] content)
        {
            this.files[fileId + "|" + version] = content == null ? new byte[0] : (byte[])content.Clone();
            return true;
        }

        #endregion
    }
}
