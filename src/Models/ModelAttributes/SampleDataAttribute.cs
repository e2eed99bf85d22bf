using System;

namespace TabletDirector.Models.ModelAttributes
{
    /// <summary>
    /// Example value of a property, for generated documentation samples.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SampleDataAttribute : Attribute
    {
        public SampleDataAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
