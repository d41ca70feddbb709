// Stand-in of the host framework: the parameters manager brick and its port (models and paths).
using System.Collections.Generic;
using System.Linq;
using ArchitectureLayer.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Xml;

namespace ParametersManager.Architecture
{
    /// <summary>
    /// The port of a parameters manager: its models and the elements named by paths.
    /// </summary>
    public interface IParametersManagerPort
    {
        #region Methods

        /// <summary>
        /// Gets a model.
        /// </summary>
        /// <param name="modelId">The id of the model.</param>
        /// <returns>The model, or null when absent.</returns>
        IModel GetModel(string modelId);

        /// <summary>
        /// Gets the element named by a path "MDL#...|CFG#...|GRP#...|PRM#...|ATB#...".
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The model, configuration, group, parameter or attribute; null when not found.</returns>
        object GetElement(string path);

        /// <summary>
        /// Gets the attribute named by a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The attribute, or null when absent or not an attribute.</returns>
        IAttribute GetAttribute(string path);

        #endregion
    }

    /// <summary>
    /// A parameters manager holding the models read from model files.
    /// </summary>
    public class ParametersManagerBrick : IParametersManagerPort, IArchitectureElement
    {
        #region Fields

        /// <summary>
        /// The models, in the order loaded.
        /// </summary>
        private readonly List<IModel> models = new List<IModel>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersManagerBrick"/> class, with no model.
        /// </summary>
        /// <param name="id">The id of the brick.</param>
        public ParametersManagerBrick(string id)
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
        /// Gets the models, in the order loaded.
        /// </summary>
        protected IList<IModel> Models
        {
            get { return this.models; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads a model file and adds its model (a model of the same id is replaced).
        /// </summary>
        /// <param name="xmlFile">The model file.</param>
        public void LoadModel(string xmlFile)
        {
            IModel model = ModelReader.Read(xmlFile);
            this.models.RemoveAll(known => known.Id == model.Id);
            this.models.Add(model);
        }

        /// <summary>
        /// Gets a model.
        /// </summary>
        /// <param name="modelId">The id of the model.</param>
        /// <returns>The model, or null when absent.</returns>
        public IModel GetModel(string modelId)
        {
            return this.models.Find(model => model.Id == modelId);
        }

        /// <summary>
        /// Gets the element named by a path, step by step from the model.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The element, or null when a step finds nothing.</returns>
        public object GetElement(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            object current = this;
            foreach (string step in path.Split('|'))
            {
                int hash = step.IndexOf('#');
                current = hash < 0 ? null : ParametersManagerBrick.Step(current, step.Substring(0, hash), step.Substring(hash + 1));
                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        /// <summary>
        /// Gets the attribute named by a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The attribute, or null when absent or not an attribute.</returns>
        public IAttribute GetAttribute(string path)
        {
            return this.GetElement(path) as IAttribute;
        }

        /// <summary>
        /// Goes one step down from an element.
        /// </summary>
        /// <param name="current">The element reached so far (the brick before the first step, or a model).</param>
        /// <param name="kind">MDL, CFG (any depth), GRP (direct sub-group), PRM or ATB.</param>
        /// <param name="id">The id of the element to reach.</param>
        /// <returns>The element reached, or null.</returns>
        internal static object Step(object current, string kind, string id)
        {
            ParametersManagerBrick brick = current as ParametersManagerBrick;
            ParameterModel model = current as ParameterModel;
            Configuration configuration = current as Configuration;
            Group group = current as Group;
            ModelElement element = current as ModelElement;
            switch (kind)
            {
                case "MDL":
                    return brick == null ? null : brick.GetModel(id);
                case "CFG":
                    return model != null ? Configuration.Find(model.Configurations, id)
                        : configuration != null ? Configuration.Find(configuration.Children, id) : null;
                case "GRP":
                    IEnumerable<Group> groups = model != null ? model.Groups : group != null ? group.Children : null;
                    return groups == null ? null : groups.FirstOrDefault(candidate => candidate.Id == id);
                case "PRM":
                    return configuration != null ? configuration.GetParameter(id)
                        : group != null ? group.GetParameter(id) : null;
                case "ATB":
                    return element == null ? null : element.GetAttribute(id);
                default:
                    return null;
            }
        }

        #endregion
    }
}
