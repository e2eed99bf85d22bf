using System;

namespace TabletDirector.Models.ModelAttributes
{
    /// <summary>
    /// Name and meaning of the URL parameter a pull trigger sends to the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerModelGetParameterAttribute : Attribute
    {
        public TriggerModelGetParameterAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }
    }
}
