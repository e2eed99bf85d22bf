/*
 * Builds a sample object of a model type by reflection. Each writable, non-indexed property is
 * filled from its SampleData or SampleDate attribute, with the current time for plain dates, and
 * with recursively built objects for class and generic list properties. A set of the types
 * currently being built stops cycles, so a type already under construction on the current path
 * yields null instead of recursing forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Areas.HelpPage
{
    /// <summary>
    /// Builds a sample instance of a model from the SampleData/SampleDate values on its properties.
    /// </summary>
    public class HelpPageSampleGenerator
    {
        public object GetSampleObject(Type type)
        {
            return GetSampleObject(type, new HashSet<Type>());
        }

        private object GetSampleObject(Type type, HashSet<Type> building)
        {
            if (type == typeof(string)) return "";
            // Value types, abstract types, types without a public parameterless constructor, and
            // types already on the building path stop here. Value types get their default (0,
            // false), and the others get null.
            if (type.IsValueType || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || !building.Add(type))
                return type.IsValueType ? Activator.CreateInstance(type) : null;

            var sample = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                // Nullable<T> is treated as T, so an int? property takes a numeric sample value.
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var data = (SampleDataAttribute)property.GetCustomAttributes(typeof(SampleDataAttribute), true).FirstOrDefault();
                var date = (SampleDateAttribute)property.GetCustomAttributes(typeof(SampleDateAttribute), true).FirstOrDefault();
                // SampleData wins over SampleDate when a property has both. SampleDate strings are
                // parsed with the invariant culture, and undecorated DateTime properties get the
                // current time.
                if (data != null)
                {
                    // A SampleData with a null Value leaves the property at its constructor value.
                    // Enums take the value through Enum.ToObject, so 2 becomes the member numbered
                    // 2; other types go through Convert.ChangeType.
                    if (data.Value != null)
                        property.SetValue(sample, propertyType.IsEnum ? Enum.ToObject(propertyType, data.Value) : Convert.ChangeType(data.Value, propertyType));
                }
                else if (date != null)
                    property.SetValue(sample, DateTime.Parse(date.Value, System.Globalization.CultureInfo.InvariantCulture));
                else if (propertyType == typeof(DateTime))
                    property.SetValue(sample, DateTime.Now);
                else if (propertyType.IsGenericType && typeof(IList).IsAssignableFrom(propertyType))
                {
                    // A generic list gets one sample element built from its type argument, so a
                    // List<OrderDetail> holds one OrderDetail. A null element, from a cycle or an
                    // unbuildable type, leaves the list empty.
                    var list = (IList)Activator.CreateInstance(propertyType);
                    var item = GetSampleObject(propertyType.GetGenericArguments()[0], building);
                    if (item != null) list.Add(item);
                    property.SetValue(sample, list);
                }
                else if (propertyType.IsClass && propertyType != typeof(string))
                    property.SetValue(sample, GetSampleObject(propertyType, building));
            }
            // Removing the type once its properties are done means only the current path is cut
            // off, so two sibling properties of the same class both get samples.
            building.Remove(type);
            return sample;
        }
    }
}
