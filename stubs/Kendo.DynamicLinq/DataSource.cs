// Stand-in for Kendo.DynamicLinq (not served here): applies a Kendo grid's filter, sort and page to a
// query through System.Linq.Dynamic.Core.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Kendo.DynamicLinq
{
    public class Sort
    {
        public string Field { get; set; }
        public string Dir { get; set; }
    }

    public class Filter
    {
        public string Field { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
        public string Logic { get; set; }
        public IEnumerable<Filter> Filters { get; set; }
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }

    public static class QueryableExtensions
    {
        public static DataSourceResult ToDataSourceResult<T>(this IQueryable<T> queryable, int take, int skip, IEnumerable<Sort> sort, Filter filter)
        {
            if (filter != null && (filter.Field != null || (filter.Filters != null && filter.Filters.Any())))
            {
                var values = new List<object>();
                queryable = queryable.Where(ToExpression(typeof(T), filter, values), values.ToArray());
            }
            var total = queryable.Count();
            if (sort != null && sort.Any())
            {
                queryable = queryable.OrderBy(string.Join(", ", sort.Select(s => SortClause(typeof(T), s))));
            }
            return new DataSourceResult { Data = queryable.Skip(skip).Take(take).ToList(), Total = total };
        }

        private static string SortClause(Type type, Sort sort)
        {
            PropertyType(type, sort.Field);
            return "it." + sort.Field + (sort.Dir == "desc" ? " descending" : " ascending");
        }

        private static string ToExpression(Type type, Filter filter, List<object> values)
        {
            if (filter.Filters != null && filter.Filters.Any())
            {
                var logic = filter.Logic == "or" ? " or " : " and ";
                return "(" + string.Join(logic, filter.Filters.Select(f => ToExpression(type, f, values))) + ")";
            }
            var propertyType = PropertyType(type, filter.Field);
            var field = "it." + filter.Field;
            var index = "@" + values.Count;
            values.Add(ConvertValue(filter.Value, propertyType));
            switch (filter.Operator)
            {
                case "eq": return field + " == " + index;
                case "neq": return field + " != " + index;
                case "lt": return field + " < " + index;
                case "lte": return field + " <= " + index;
                case "gt": return field + " > " + index;
                case "gte": return field + " >= " + index;
                case "startswith": return field + ".StartsWith(" + index + ")";
                case "endswith": return field + ".EndsWith(" + index + ")";
                case "contains": return field + ".Contains(" + index + ")";
                case "doesnotcontain": return "!" + field + ".Contains(" + index + ")";
                default: throw new NotSupportedException("Filter operator " + filter.Operator);
            }
        }

        // The type of a property path such as "HomeLocation.Name"; an unknown name is refused.
        private static Type PropertyType(Type type, string field)
        {
            foreach (var name in (field ?? "").Split('.'))
            {
                var property = type.GetProperty(name);
                if (property == null) throw new ArgumentException("Unknown field " + field);
                type = property.PropertyType;
            }
            return type;
        }

        private static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value)) return value;
            var text = value as string;
            if (text != null) return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
            return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
        }
    }
}
