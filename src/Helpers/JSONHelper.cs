using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace TabletDirector.Helpers
{
    /// <summary>
    /// Writes a message object in the data formats a host trigger can ask for.
    /// </summary>
    public static class JSONHelper
    {
        public static string ToJSON(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string ToXML(this object obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The rows of the object's own ToCSV method; null when its type has none.
        /// </summary>
        public static string ToCSV(this object obj)
        {
            return CallCsvMethod(obj, "ToCSV");
        }

        /// <summary>
        /// The header of the object's own ToHeaderCSV method; null when its type has none.
        /// </summary>
        public static string ToHeaderCSV(this object obj)
        {
            return CallCsvMethod(obj, "ToHeaderCSV");
        }

        private static string CallCsvMethod(object obj, string name)
        {
            var method = obj.GetType().GetMethods().FirstOrDefault(m => m.Name == name && !m.IsStatic && m.ReturnType == typeof(string)
                                                                        && m.GetParameters().All(p => p.IsOptional));
            if (method == null)
            {
                return null;
            }
            return (string)method.Invoke(obj, method.GetParameters().Select(p => p.DefaultValue).ToArray());
        }
    }
}
