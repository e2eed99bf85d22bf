using System;

namespace TabletDirector.Models.ModelAttributes
{
    /// <summary>
    /// Example date of a property, given as text, for generated documentation samples.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SampleDateAttribute : Attribute
    {
        public SampleDateAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
