/*
 * Attribute recording a receive Type on a field; AttributeUsage allows it only on fields, enum
 * members included.
 */
using System;

namespace TabletDirector.Models.ModelAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerModelReceiveTypeAttribute : Attribute
    {
        public TriggerModelReceiveTypeAttribute(Type receiveType)
        {
            ReceiveType = receiveType;
        }

        public Type ReceiveType { get; private set; }
    }
}
