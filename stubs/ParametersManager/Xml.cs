// Stand-in of the host framework: the reader of the model files (XML, one model a file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes.Mixed;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Xml
{
    /// <summary>
    /// Reads a model file: Model, Configuration, Group, Parameter, ParameterRef, Attribute and File elements.
    /// </summary>
    public static class ModelReader
    {
        #region Methods

        /// <summary>
        /// Reads the model of a model file.
        /// </summary>
        /// <param name="xmlFile">The model file.</param>
        /// <returns>The model.</returns>
        public static IModel Read(string xmlFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(xmlFile);
            XmlElement root = document.DocumentElement;
            if (root.Name != "Model")
            {
                throw new FormatException(xmlFile + ": the root element must be Model.");
            }

            ParameterModel model = new ParameterModel(ModelReader.Required(root, "id"));
            List<KeyValuePair<Group, XmlElement>> references = new List<KeyValuePair<Group, XmlElement>>();
            foreach (XmlElement child in ModelReader.Children(root))
            {
                switch (child.Name)
                {
                    case "Configuration":
                        model.Configurations.Add(ModelReader.ReadConfiguration(child, model.Path));
                        break;
                    case "Group":
                        model.Groups.Add(ModelReader.ReadGroup(child, model.Path, references));
                        break;
                    case "File":
                        model.SetFileContent(ModelReader.Required(child, "id"), ModelReader.Required(child, "version"), ModelReader.ParseHex(child.InnerText));
                        break;
                    default:
                        throw new FormatException(xmlFile + ": unexpected element " + child.Name + " in Model.");
                }
            }

            // A reference may name a configuration declared after the group: they are resolved once all is read.
            foreach (KeyValuePair<Group, XmlElement> reference in references)
            {
                string path = ModelReader.Required(reference.Value, "path");
                object found = model;
                foreach (string step in path.Split('|'))
                {
                    int hash = step.IndexOf('#');
                    found = found == null || hash < 0 ? null : ParametersManagerBrick.Step(found, step.Substring(0, hash), step.Substring(hash + 1));
                }

                IParameter parameter = found as IParameter;
                if (parameter == null)
                {
                    throw new FormatException(xmlFile + ": the ParameterRef " + path + " names no parameter.");
                }

                reference.Key.Parameters[reference.Key.Parameters.IndexOf(null)] = parameter;
            }

            return model;
        }

        /// <summary>
        /// Reads a configuration: its attributes, parameters and sub-configurations.
        /// </summary>
        /// <param name="element">The Configuration element.</param>
        /// <param name="ownerPath">The path of the model or configuration that holds it.</param>
        /// <returns>The configuration.</returns>
        private static Configuration ReadConfiguration(XmlElement element, string ownerPath)
        {
            string id = ModelReader.Required(element, "id");
            Configuration configuration = new Configuration(id, ownerPath + "|CFG#" + id);
            foreach (XmlElement child in ModelReader.Children(element))
            {
                switch (child.Name)
                {
                    case "Attribute":
                        configuration.Attributes.Add(ModelReader.ReadAttribute(child));
                        break;
                    case "Parameter":
                        configuration.Parameters.Add(ModelReader.ReadParameter(child, configuration.Path));
                        break;
                    case "Configuration":
                        configuration.Children.Add(ModelReader.ReadConfiguration(child, configuration.Path));
                        break;
                    default:
                        throw new FormatException("Unexpected element " + child.Name + " in the configuration " + configuration.Path + ".");
                }
            }

            return configuration;
        }

        /// <summary>
        /// Reads a group: its parameters, references to parameters (left null until resolved) and sub-groups.
        /// </summary>
        /// <param name="element">The Group element.</param>
        /// <param name="ownerPath">The path of the model or group that holds it.</param>
        /// <param name="references">Receives the references to resolve.</param>
        /// <returns>The group.</returns>
        private static Group ReadGroup(XmlElement element, string ownerPath, IList<KeyValuePair<Group, XmlElement>> references)
        {
            string id = ModelReader.Required(element, "id");
            Group group = new Group(id, ownerPath + "|GRP#" + id);
            foreach (XmlElement child in ModelReader.Children(element))
            {
                switch (child.Name)
                {
                    case "Parameter":
                        group.Parameters.Add(ModelReader.ReadParameter(child, group.Path));
                        break;
                    case "ParameterRef":
                        group.Parameters.Add(null);
                        references.Add(new KeyValuePair<Group, XmlElement>(group, child));
                        break;
                    case "Group":
                        group.Children.Add(ModelReader.ReadGroup(child, group.Path, references));
                        break;
                    default:
                        throw new FormatException("Unexpected element " + child.Name + " in the group " + group.Path + ".");
                }
            }

            return group;
        }

        /// <summary>
        /// Reads a parameter and its attributes.
        /// </summary>
        /// <param name="element">The Parameter element.</param>
        /// <param name="ownerPath">The path of the configuration or group that declares it.</param>
        /// <returns>The parameter.</returns>
        private static Parameter ReadParameter(XmlElement element, string ownerPath)
        {
            string id = ModelReader.Required(element, "id");
            Parameter parameter = new Parameter(id, ownerPath + "|PRM#" + id);
            foreach (XmlElement child in ModelReader.Children(element))
            {
                if (child.Name != "Attribute")
                {
                    throw new FormatException("Unexpected element " + child.Name + " in the parameter " + parameter.Path + ".");
                }

                parameter.Attributes.Add(ModelReader.ReadAttribute(child));
            }

            return parameter;
        }

        /// <summary>
        /// Reads an attribute of its type, with its initial value when one is given.
        /// </summary>
        /// <param name="element">The Attribute element.</param>
        /// <returns>The attribute.</returns>
        private static Valorizations.Attributes.Attribute ReadAttribute(XmlElement element)
        {
            string id = ModelReader.Required(element, "id");
            Valorizations.Attributes.Attribute attribute;
            switch (ModelReader.Required(element, "type"))
            {
                case "String":
                    attribute = new StringAttribute(id);
                    break;
                case "Boolean":
                    attribute = new BooleanAttribute(id);
                    break;
                case "Int16":
                    attribute = new Int16Attribute(id);
                    break;
                case "UInt16":
                    attribute = new UInt16Attribute(id);
                    break;
                case "UInt32":
                    attribute = new UInt32Attribute(id);
                    break;
                case "Int16Mixed":
                    attribute = new Int16MixedAttribute(id);
                    break;
                case "Enum":
                    attribute = new EnumAttribute<uint>(id, ModelReader.Required(element, "labels").Split(','));
                    break;
                default:
                    throw new FormatException("Unknown type " + element.GetAttribute("type") + " of the attribute " + id + ".");
            }

            if (element.HasAttribute("value"))
            {
                attribute.ChangeFromString(null, element.GetAttribute("value"));
            }

            return attribute;
        }

        /// <summary>
        /// Gets the child elements of an element (comments and text left out).
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The child elements.</returns>
        private static IEnumerable<XmlElement> Children(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    yield return (XmlElement)node;
                }
            }
        }

        /// <summary>
        /// Gets an XML attribute that must be present.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name of the XML attribute.</param>
        /// <returns>Its value.</returns>
        private static string Required(XmlElement element, string name)
        {
            if (!element.HasAttribute(name))
            {
                throw new FormatException("The element " + element.Name + " has no " + name + ".");
            }

            return element.GetAttribute(name);
        }

        /// <summary>
        /// Parses hex bytes (white space ignored).
        /// </summary>
        /// <param name="text">The hex text.</param>
        /// <returns>The bytes.</returns>
        private static byte[] ParseHex(string text)
        {
            string hex = string.Concat(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Odd count of hex digits in a File element.");
            }

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }

        #endregion
    }
}
