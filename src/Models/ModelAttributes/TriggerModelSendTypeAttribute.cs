/*
 * Attribute recording a send Type on a field; like the receive-type attribute, it is limited to
 * fields.
 */
using System;

namespace TabletDirector.Models.ModelAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerModelSendTypeAttribute : Attribute
    {
        public TriggerModelSendTypeAttribute(Type sendType)
        {
            SendType = sendType;
        }

        public Type SendType { get; private set; }
    }
}
