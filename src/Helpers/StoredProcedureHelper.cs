/*
 * Runs a stored procedure and maps each row of its first result set onto a new object of the
 * requested type. Properties are matched to result columns by name. It opens its own SqlConnection
 * from the context's connection string rather than using the context's connection, and disposes
 * the connection, command and reader on return. An empty result yields an empty list, never null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace TabletDirector.Helpers
{
    public class StoredProcedureHelper
    {
        public static List<T> SqlQuery<T>(DbContext db, string sql, params object[] parameters)
        {
            List<T> returnList = new List<T>();

            using (var connection = new SqlConnection(db.Database.Connection.ConnectionString))
            {
                using (var cmd = new SqlCommand(sql, connection))
                {
                    // sql is taken as the procedure name, not query text, so parameters must be
                    // SqlParameter instances; SqlParameterCollection.Add(object) throws
                    // InvalidCastException for anything else.
                    cmd.CommandType = CommandType.StoredProcedure;

                    foreach (var parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    connection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Every public property, read-only ones included, becomes a key, and
                            // reader[col] throws IndexOutOfRangeException when the result has no
                            // column of that name; read-only properties are skipped only after
                            // that lookup.
                            var columns = typeof(T).GetProperties().ToDictionary(
                              field => field.Name,
                              field => field.Name);
                            while (reader.Read())
                            {
                                // T needs a public parameterless constructor, or
                                // Activator.CreateInstance throws.
                                var newObject = (T)Activator.CreateInstance(typeof(T));

                                foreach (var col in columns.Keys)
                                {
                                    var prop = newObject.GetType().GetProperty(columns[col], BindingFlags.Public | BindingFlags.Instance);
                                    if (null != prop && prop.CanWrite)
                                    {
                                        // Convert.ChangeType throws on DBNull and on Nullable<>
                                        // property types, so NULL columns set null (the default) and
                                        // nullable properties convert to their underlying type.
                                        var value = reader[col];
                                        // A property of type int? maps through int, so a column
                                        // value of 5 becomes 5 and NULL becomes null.
                                        var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                                        prop.SetValue(newObject, value == DBNull.Value ? null : Convert.ChangeType(value, targetType), null);
                                    }
                                }

                                returnList.Add(newObject);
                            }
                        }

                        reader.Close();
                    }
                }
            }

            return returnList;
        }
    }
}
