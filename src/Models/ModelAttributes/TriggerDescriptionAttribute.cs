/*
 * Attribute holding a description string; AttributeUsage lets it sit only on fields, such as enum
 * members.
 */
using System;

namespace TabletDirector.Models.ModelAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerDescriptionAttribute : Attribute
    {
        public TriggerDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
