/*
 * Maps the rows of a DbCommand's result set to typed values. Value types are read from a single
 * column; other types get one new object per row, with each column written to the public property
 * of the same name. Both paths resolve the target type to a DbDataReader getter in SupportedTypes
 * and call it by reflection for non-null cells. Each value then passes through a convertor that
 * rebuilds enums and can re-kind DateTime. The synchronous queries are lazy iterators that keep
 * the reader open while enumerating, while the async ones read every row into a list before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace Net.Tortevik.DorneDex.Tools.Data
{
    using Type = System.Type;

    public static class DbCommandExtension
    {
        /// <summary>
        /// Types are matched by the Type itself (Mono gives the built-in types no GUID); enums are
        /// looked up through their underlying type.
        /// </summary>
        private static readonly Type DateTimeGUID = typeof(System.DateTime);
        /// <summary>
        /// Keyed by the plain type after Nullable and enum unwrapping; each value is the
        /// DbDataReader method that reads a column of that type by ordinal, called later through
        /// Invoke. An int? property, for example, looks up typeof(Int32) and is read with GetInt32.
        /// </summary>
        private static readonly Dictionary<Type, MethodInfo> SupportedTypes = new Dictionary<Type, MethodInfo>
        {
            { typeof(Int64), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetInt64)) },
            { typeof(Int32), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetInt32)) },
            { typeof(Int16), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetInt16)) },
            { typeof(byte), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetByte)) },
            { typeof(double), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetDouble)) },
            { typeof(decimal), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetDecimal)) },
            { typeof(float), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetFloat)) },
            { typeof(bool), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetBoolean)) },
            { typeof(char), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetChar)) },
            { typeof(Guid), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetGuid)) },
            { DateTimeGUID, typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetDateTime)) },
            { typeof(string), typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetString)) }
        };

        /// <summary>
        /// Per-column plan built once for a reader: Index is the ordinal tested for DBNull,
        /// GetValue reads the cell from the captured reader, and SetValue converts the value and
        /// stores it on a row object.
        /// </summary>
        private struct ColumnInfo<T>
        {
            public int Index { get; set; }
            public Func<object> GetValue { get; set; }
            public Action<T, object> SetValue { get; set; }
        }

        /// <summary>
        /// Carries the options shared by every convertor built for one query.
        /// </summary>
        private class ConvertorContext
        {
            public DateTimeKind? DateTimeKind { get; set; }
        }

        /// <summary>
        /// Chooses how a raw value from the reader becomes the stored value: enums are rebuilt from
        /// their underlying number, DateTime may be re-kinded, and every other type passes through
        /// unchanged. Null stays null on every branch.
        /// </summary>
        private static Func<object, object> GetValueConvertor(Type valueType, ConvertorContext context)
        {
            if (valueType.IsEnum)
            {
                return (value) =>
                {
                    if (value == null) return null;
                    return Enum.ToObject(valueType, value);
                };
            }
            else if (valueType == DateTimeGUID)
            {
                // The kind is read once, when the convertor is made, and the lambda captures that
                // copy.
                var dateTimeKind = context?.DateTimeKind;
                return (value) =>
                {
                    if (value == null) return null;
                    if (dateTimeKind == System.DateTimeKind.Utc)
                    {
                        // Converts the clock time, and an Unspecified value is treated as local:
                        // with the machine at UTC+2, 10:00 becomes 08:00 with Kind Utc.
                        return ((System.DateTime)value).ToUniversalTime();
                    }
                    else if (dateTimeKind == System.DateTimeKind.Local)
                    {
                        // Only relabels the value as Local; 10:00 stays 10:00.
                        return System.DateTime.SpecifyKind((System.DateTime)value, System.DateTimeKind.Local);
                    }
                    else
                    {
                        return value;
                    }
                };
            }
            else
            {
                return (value) => { return value; };
            }
        }

        /// <summary>
        /// Being an iterator, nothing here runs, not even the type check, until the caller starts
        /// enumerating. The command executes then, and the reader is disposed when enumeration
        /// finishes or the enumerator is disposed.
        /// </summary>
        private static IEnumerable<T> SingleColumnSqlQuery<T>(DbCommand command, DateTimeKind? dateTimeKind)
        {
            var valueType = typeof(T);
            // Strips Nullable so int? is read like int; null cells are handled by IsDBNull below.
            valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;

            // Enums are read through their underlying type, e.g. a short-backed enum through
            // GetInt16, and the convertor turns the number back into the enum.
            var valueGuid = valueType.IsEnum ? valueType.GetEnumUnderlyingType() : valueType;
            if (!SupportedTypes.TryGetValue(valueGuid, out var getValue))
            {
                throw new ArgumentException($"Type '{typeof(T).FullName}' is not supported.");
            }

            using (DbDataReader reader = command.ExecuteReader())
            {
                // Only more than one column is rejected; the value is always read from ordinal 0.
                if (reader.FieldCount > 1)
                {
                    throw new InvalidOperationException("The SQL query should only return one column.");
                }

                var conversionContext = new ConvertorContext
                {
                    DateTimeKind = dateTimeKind,
                };
                var valueConvertor = GetValueConvertor(valueType, conversionContext);

                while (reader.Read())
                {
                    // The typed getter is only called on non-null cells; DBNull becomes null.
                    object value = reader.IsDBNull(0) ? null : valueConvertor(getValue.Invoke(reader, new object[] { 0 }));

                    yield return (T)value;
                }
            }
        }

        /// <summary>
        /// Same steps as SingleColumnSqlQuery, but eager: the type check and the query run when
        /// this is called, and all rows are collected into a list so the reader is closed before
        /// the task completes.
        /// </summary>
        private static async Task<IEnumerable<T>> SingleColumnSqlQueryAsync<T>(CancellationToken cancellationToken, DbCommand command, DateTimeKind? dateTimeKind)
        {
            var result = new List<T>();
            var valueType = typeof(T);
            valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;

            var valueGuid = valueType.IsEnum ? valueType.GetEnumUnderlyingType() : valueType;
            if (!SupportedTypes.TryGetValue(valueGuid, out var getValue))
            {
                throw new ArgumentException($"Type '{typeof(T).FullName}' is not supported.");
            }

            using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                if (reader.FieldCount > 1)
                {
                    throw new InvalidOperationException("The SQL query should only return one column.");
                }

                var conversionContext = new ConvertorContext
                {
                    DateTimeKind = dateTimeKind,
                };
                var valueConvertor = GetValueConvertor(valueType, conversionContext);

                while (await reader.ReadAsync(cancellationToken))
                {
                    object value = reader.IsDBNull(0) ? null : valueConvertor(getValue.Invoke(reader, new object[] { 0 }));

                    result.Add((T)value);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one ColumnInfo per result column by matching the column name to a public property
        /// of T through Type.GetProperty, which is case-sensitive. A column without a matching
        /// property, or a property of a type not in SupportedTypes, throws before any row is read.
        /// The delegates capture the reader, so the list is only usable while that reader is open.
        /// </summary>
        private static List<ColumnInfo<T>> GetColumnInfos<T>(DbDataReader reader, DateTimeKind? dateTimeKind) where T : new()
        {
            var result = new List<ColumnInfo<T>>();

            var conversionContext = new ConvertorContext
            {
                DateTimeKind = dateTimeKind, 
            };

            for (int i = 0; i < reader.FieldCount; i++)
            {
                // A for loop variable is shared across iterations, so the copy gives each GetValue
                // closure its own ordinal.
                var index = i;
                var columnName = reader.GetName(index);
                var propertyInfo =
                    typeof(T).GetProperty(columnName) ??
                    throw new ArgumentException($"The type '{typeof(T).FullName}' does not contain a property named '{columnName}'");

                var propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                var propertyGuid = propertyType.IsEnum ? propertyType.GetEnumUnderlyingType() : propertyType;
                if (SupportedTypes.TryGetValue(propertyGuid, out var getValue))
                {
                    var valueConvertor = GetValueConvertor(propertyType, conversionContext);

                    var columnInfo = new ColumnInfo<T>
                    {
                        Index = index,
                        GetValue = () => getValue.Invoke(reader, new object[] { index }),
                        SetValue = (obj, value) => { propertyInfo.SetValue(obj, valueConvertor(value)); }
                    };
                    result.Add(columnInfo);
                }
                else
                {
                    throw new ArgumentException($"Property '{propertyInfo.Name}' of type '{typeof(T).FullName}' is of unsupported type '{propertyInfo.PropertyType.FullName}'");
                }
            }

            return result;
        }

        /// <summary>
        /// Lazy like SingleColumnSqlQuery: the command runs and the columns are mapped on first
        /// enumeration. Each row gets a fresh T, and null cells reach SetValue as null.
        /// </summary>
        private static IEnumerable<T> MultiColumnSqlQuery<T>(DbCommand command, DateTimeKind? dateTimeKind) where T : new()
        {
            using (DbDataReader reader = command.ExecuteReader())
            {
                var columns = GetColumnInfos<T>(reader, dateTimeKind);

                while (reader.Read())
                {
                    var result = new T();

                    foreach (var column in columns)
                    {
                        object value = reader.IsDBNull(column.Index) ? null : column.GetValue();
                        column.SetValue(result, value);
                    }

                    yield return result;
                }
            }
        }

        /// <summary>
        /// Eager counterpart of MultiColumnSqlQuery that buffers all rows into a list.
        /// </summary>
        private static async Task<IEnumerable<T>> MultiColumnSqlQueryAsync<T>(CancellationToken cancellationToken, DbCommand command, DateTimeKind? dateTimeKind) where T : new()
        {
            var result = new List<T>();

            using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                var columns = GetColumnInfos<T>(reader, dateTimeKind);

                while (await reader.ReadAsync(cancellationToken))
                {
                    var item = new T();

                    foreach (var column in columns)
                    {
                        object value = reader.IsDBNull(column.Index) ? null : column.GetValue();
                        column.SetValue(item, value);
                    }

                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Routes by T: any value type, including Nullable and enums, goes to the single-column
        /// reader, and reference types are mapped column to property. The new() constraint keeps
        /// string out, which the overload below covers.
        /// </summary>
        public static IEnumerable<T> SqlQuery<T>(this DbCommand command, DateTimeKind? dateTimeKind = null) where T : new()
        {
            if (typeof(T).IsValueType)
            {
                return SingleColumnSqlQuery<T>(command, dateTimeKind);
            }
            else
            {
                return MultiColumnSqlQuery<T>(command, dateTimeKind);
            }
        }

        /// <summary>
        /// Yields the only column as strings; a null cell yields null.
        /// </summary>
        public static IEnumerable<string> SqlQuery(this DbCommand command, DateTimeKind? dateTimeKind = null) => SingleColumnSqlQuery<string>(command, dateTimeKind);

        /// <summary>
        /// Async form of the routing above; the returned task completes after every row has been
        /// read.
        /// </summary>
        public static Task<IEnumerable<T>> SqlQueryAsync<T>(this DbCommand command, CancellationToken cancellationToken, DateTimeKind? dateTimeKind = null) where T : new()
        {
            if (typeof(T).IsValueType)
            {
                return SingleColumnSqlQueryAsync<T>(cancellationToken, command, dateTimeKind);
            }
            else
            {
                return MultiColumnSqlQueryAsync<T>(cancellationToken, command, dateTimeKind);
            }
        }
    }
}
