/*
 * Converts among .NET types, SqlDbType values and SQL type names through three lookup tables that
 * the static constructor fills once, before any member runs, so every later call only reads them.
 * GetDbType and the SqlDbType overload of GetDotNetType throw ArgumentException on unknown keys,
 * while the name overload never throws for a non-null name. ReturnCorrectedSqlValue does not use
 * the tables and only reshapes value text for a given SqlDbType.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LanteNor.Classes
{
    /// <summary>
    /// Maps between .NET types, SqlDbType values and SQL type names written as text.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Keys are non-nullable types only; GetDbType strips Nullable&lt;T&gt; first, so
        /// typeof(int?) finds the int entry.
        /// </summary>
        private static readonly Dictionary<Type, SqlDbType> typeMap;
        /// <summary>
        /// Several keys share one result, e.g. NVarChar, NChar, VarChar and Char all give string.
        /// Every typeMap entry maps back to its own type except char[], which goes to NVarChar and
        /// returns as string.
        /// </summary>
        private static readonly Dictionary<SqlDbType, Type> typeBySqlDbType;
        /// <summary>
        /// Lookups use the default case-sensitive comparer, so "INT" misses and falls back to
        /// string. Only the length-one forms such as "nchar(1)" or "binary(1)" are keys;
        /// "nchar(10)" is not, and also gives string.
        /// </summary>
        private static readonly Dictionary<string, Type> typeBySqlTypeName;

        static SqlHelper()
        {
            // Type to SqlDbType, one way only: decimal maps to Money and DateTime to DateTime2, so
            // not every SQL type is reachable.
            typeMap = new Dictionary<Type, SqlDbType>
            {
                [typeof(string)] = SqlDbType.NVarChar,
                [typeof(char[])] = SqlDbType.NVarChar,
                [typeof(byte)] = SqlDbType.TinyInt,
                [typeof(short)] = SqlDbType.SmallInt,
                [typeof(int)] = SqlDbType.Int,
                [typeof(long)] = SqlDbType.BigInt,
                [typeof(byte[])] = SqlDbType.Image,
                [typeof(bool)] = SqlDbType.Bit,
                [typeof(DateTime)] = SqlDbType.DateTime2,
                [typeof(DateTimeOffset)] = SqlDbType.DateTimeOffset,
                [typeof(decimal)] = SqlDbType.Money,
                [typeof(float)] = SqlDbType.Real,
                [typeof(double)] = SqlDbType.Float,
                [typeof(TimeSpan)] = SqlDbType.Time
            };
            //do not support for Udt/Xml
            typeBySqlDbType = new Dictionary<SqlDbType, Type>
            {
                [SqlDbType.NVarChar] = typeof(string),
                [SqlDbType.NChar] = typeof(string),
                [SqlDbType.VarChar] = typeof(string),
                [SqlDbType.Char] = typeof(string),
                [SqlDbType.TinyInt] = typeof(byte),
                [SqlDbType.SmallInt] = typeof(short),
                [SqlDbType.Int] = typeof(int),
                [SqlDbType.BigInt] = typeof(long),
                [SqlDbType.Image] = typeof(byte[]),
                [SqlDbType.Bit] = typeof(bool),
                [SqlDbType.Date] = typeof(DateTime),
                [SqlDbType.DateTime] = typeof(DateTime),
                [SqlDbType.DateTime2] = typeof(DateTime),
                [SqlDbType.DateTimeOffset] = typeof(DateTimeOffset),
                [SqlDbType.Time] = typeof(TimeSpan),
                [SqlDbType.Money] = typeof(decimal),
                [SqlDbType.Real] = typeof(float),
                [SqlDbType.Float] = typeof(double),
                [SqlDbType.Decimal] = typeof(decimal)
            };
            //XML NTEXT BINARY VARBINARY(max)
            typeBySqlTypeName = new Dictionary<string, Type>
            {
                ["bigint"] = typeof(long), // 64-bit
                ["binary"] = typeof(byte[]),
                ["bit"] = typeof(bool),
                ["char"] = typeof(string), // text
                ["date"] = typeof(DateTime),
                ["datetime"] = typeof(DateTime),
                ["datetime2"] = typeof(DateTime),
                ["datetimeoffset"] = typeof(DateTimeOffset),
                ["decimal"] = typeof(decimal),
                ["float"] = typeof(double),
                ["image"] = typeof(byte[]),
                ["int"] = typeof(int), // 32-bit
                ["money"] = typeof(decimal),
                ["nchar"] = typeof(string), // "text"
                ["numeric"] = typeof(decimal),
                ["nvarchar"] = typeof(string),
                ["nvarchar(1)"] = typeof(char),
                ["nchar(1)"] = typeof(char),
                ["real"] = typeof(float),
                ["rowversion"] = typeof(byte[]),
                ["smallint"] = typeof(short), // 16-bit
                ["smallmoney"] = typeof(decimal),
                ["sql_variant"] = typeof(object),
                ["text"] = typeof(string), // also xml
                ["tinyint"] = typeof(byte), // 8-bit
                ["uniqueidentifier"] = typeof(Guid),
                ["varbinary"] = typeof(byte[]),
                ["varbinary(1)"] = typeof(byte),
                ["binary(1)"] = typeof(byte),
                ["varchar"] = typeof(string) // also xml
            };
        }

        /// <summary>
        /// Throws ArgumentException for any type not in the map.
        /// </summary>
        public static SqlDbType GetDbType(Type giveType)
        {
            //allow nullable types
            giveType = Nullable.GetUnderlyingType(giveType) ?? giveType;
            // For example, typeof(long?) becomes long and yields BigInt, while typeof(Guid) has no
            // entry and reaches the throw.
            if (typeMap.ContainsKey(giveType))
            {
                return typeMap[giveType];
            }

            throw new ArgumentException(giveType.FullName + " is not a supported .NET class");
        }

        /// <summary>
        /// Same lookup with T resolved to its Type, so Nullable unwrapping applies here too.
        /// </summary>
        public static SqlDbType GetDbType<T>()
        {
            return GetDbType(typeof(T));
        }

        public static Type GetDotNetType(SqlDbType giveType)
        {
            // SqlDbType.Decimal returns decimal here, although GetDbType never produces Decimal,
            // since it sends decimal to Money.
            if (typeBySqlDbType.ContainsKey(giveType))
            {
                return typeBySqlDbType[giveType];
            }

            throw new ArgumentException(giveType + " is not a supported SQL Type");
        }

        /// <summary>
        /// Unknown or differently cased names fall back to string instead of throwing.
        /// </summary>
        public static Type GetDotNetType(string dataType)
        {
            // A null name makes ContainsKey throw ArgumentNullException before the fallback can
            // apply.
            if (typeBySqlTypeName.ContainsKey(dataType))
            {
                return typeBySqlTypeName[dataType];
            }

            return typeof(string);
        }

        /// <summary>
        /// For Decimal, Money and Float, dots become commas first; then spaces and surrounding
        /// single quotes are removed, e.g. " '1.5' " gives "1,5".
        /// </summary>
        public static string ReturnCorrectedSqlValue(string valueIn, SqlDbType typen)
        {
            // Real is not among these cases, so "1.5" under Real keeps its dot.
            switch (typen)
            {
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.Float:
                    valueIn = valueIn.Replace('.', ',');
                    break;
            }

            // Whitespace is trimmed first so the quotes reach the ends; Trim('\'') then removes
            // every leading and trailing quote but keeps inner spaces, e.g. "' a '" becomes " a ".
            // A null valueIn throws NullReferenceException.
            valueIn = valueIn.Trim().Trim('\'');
            return valueIn;
        }
    }
}
