// Stand-in for the parameters manager framework: a tree of MDL/CFG/PRM/ATB nodes read from an XML
// model (element name = node type, "id" attribute = node id, an ATB's text = its value), found by
// paths of nodes "TYPE#ID" joined by "|". It holds only what the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Objects;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations
{
    public static class ElementPath
    {
        public static string _CreateNode(string type, string id)
        {
            return type + "#" + id;
        }

        public static string _CreatePathFromNodes(params string[] nodes)
        {
            return string.Join("|", nodes);
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        event Action<object, IAttribute> ValueChanged;
        string AsString();
        bool AsBoolean();
        object AsObject();
        bool ChangeFrom(object sender, object value);
        void ChangeFromString(object sender, string value);
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        IAttribute GetAttribute(string name);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
    }
}

namespace ParametersManager.Valorizations.Objects
{
    /// <summary>
    /// A node of the model that holds other nodes: a model, a configuration or a parameter.
    /// </summary>
    public class ModelElement : IConfiguration, IParameter
    {
        public readonly Dictionary<string, object> Children = new Dictionary<string, object>();

        public ModelElement(XElement xml)
        {
            foreach (XElement child in xml.Elements())
            {
                string node = ElementPath._CreateNode(child.Name.LocalName, (string)child.Attribute("id"));
                Children[node] = child.Name.LocalName == "ATB" ? new ModelAttribute(child.Value) : (object)new ModelElement(child);
            }
        }

        public IAttribute GetAttribute(string name)
        {
            object attribute;
            Children.TryGetValue(ElementPath._CreateNode("ATB", name), out attribute);
            return attribute as IAttribute;
        }
    }

    /// <summary>
    /// An attribute of the model: its value is kept as text.
    /// </summary>
    public class ModelAttribute : IAttribute
    {
        private string value;

        public ModelAttribute(string value)
        {
            this.value = value;
        }

        public event Action<object, IAttribute> ValueChanged;

        public string AsString()
        {
            return value;
        }

        public bool AsBoolean()
        {
            return bool.Parse(value);
        }

        public object AsObject()
        {
            return value;
        }

        public bool ChangeFrom(object sender, object value)
        {
            ChangeFromString(sender, Convert.ToString(value, CultureInfo.InvariantCulture));
            return true;
        }

        public void ChangeFromString(object sender, string value)
        {
            if (this.value != value)
            {
                this.value = value;
                ValueChanged?.Invoke(sender, this);
            }
        }
    }
}

namespace ParametersManager.Architecture
{
    /// <summary>
    /// A parameters manager brick over the model read from an XML stream.
    /// </summary>
    public class ParametersManagerBrick
    {
        private readonly ModelElement root;

        public ParametersManagerBrick(string id, Stream model)
        {
            Id = id;
            root = new ModelElement(XElement.Load(model));
        }

        public string Id { get; }

        /// <summary>
        /// Returns the node at the path, or null when there is none.
        /// </summary>
        public object GetElement(string path)
        {
            object element = root;
            foreach (string node in path.Split('|'))
            {
                ModelElement parent = element as ModelElement;
                if (parent == null || !parent.Children.TryGetValue(node, out element))
                {
                    return null;
                }
            }
            return element;
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }
    }
}

namespace Ps2ParametersManager
{
    public class Ps2ParametersManagerPort : ParametersManager.Architecture.ParametersManagerBrick
    {
        public Ps2ParametersManagerPort(string id, Stream model) : base(id, model)
        {
        }
    }
}
