// Stand-in for the host's client custom-control framework (not the real SDK): the base classes and
// attributes a plug-in control is written against, and the attributes the host reads to load it.
using System;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;

namespace SoftwareHouse.CrossFire.Client.CustomControlClientFramework
{
    public enum CustomControlType
    {
        Field,
        Form
    }

    /// <summary>Names the data class a custom control edits.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomControlAttribute : Attribute
    {
        public CustomControlAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; }
    }

    /// <summary>A control the host puts in one of its edit forms.</summary>
    public class CustomControlBase : UserControl
    {
        /// <summary>The object the host's form edits; set by the host before <see cref="Initialized"/>.</summary>
        public DataServiceObject DataObject { get; set; }

        /// <summary>Called by the host once the control stands in its form and has its <see cref="DataObject"/>.</summary>
        public virtual void Initialized()
        {
        }

        public virtual CustomControlType CustomControlType
        {
            get { return CustomControlType.Field; }
        }
    }
}

namespace SoftwareHouse.CrossFire.Client.Core
{
    /// <summary>Marks a class the host loads as a client component.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClientComponentAttribute : Attribute
    {
        public ClientComponentAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }

    /// <summary>Marks the client component's property the host reads for the control it shows in an edit form.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ClientComponentEditUIAttribute : Attribute
    {
    }
}

namespace SoftwareHouse.NextGen.Client.ClientComponents.CustomControl
{
    /// <summary>Base of the client components that hand the host a custom control.</summary>
    public abstract class CustomControlBaseClientComponent
    {
    }
}

namespace SoftwareHouse.CrossFire.Common.CustomControlDataFramework
{
    /// <summary>The data a custom control keeps with the object it edits.</summary>
    [Serializable]
    public abstract class CustomControlBaseData
    {
        public virtual bool Validate()
        {
            return true;
        }
    }
}
