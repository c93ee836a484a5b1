/*
 * Keeps a two-way mapping between DataType values and CLR types, filled once by the static
 * constructor before any lookup. Each DataType maps back to one canonical CLR type, while several
 * CLR types can map onto the same DataType. A lookup that misses falls back to DataType.Unknown or
 * to string.
 */
using System;
using System.Collections.Generic;

namespace MobileClient.Data
{
    /// <summary>
    /// This class provides useful methods for dealing with different types.
    /// </summary>
    public static class DataTypeUtils
    {
        private static Dictionary<DataType, Type> dataTypeToTypeDict;
        private static Dictionary<Type, DataType> typeToDataTypeDict;

        static DataTypeUtils()
        {
            dataTypeToTypeDict = new Dictionary<DataType, Type>();
            typeToDataTypeDict = new Dictionary<Type, DataType>();

            // long comes first, which makes it the canonical Integer type; listing it again only
            // rewrites the same reverse entry.
            Register(DataType.Integer, typeof(long), typeof(byte), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(ushort), typeof(uint), typeof(ulong));
            Register(DataType.Real,    typeof(double), typeof(float), typeof(decimal));
            Register(DataType.Text,    typeof(string));
            Register(DataType.DateTime, typeof(DateTime));
            Register(DataType.Bool, typeof(bool));
            Register(DataType.Blob,    typeof(byte[]));
        }

        private static void Register(DataType dataType, params Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            if (types.Length < 1)
            {
                throw new ArgumentOutOfRangeException("types");
            }

            // Only types[0] is kept as the canonical type; the other types become reverse entries
            // only.
            dataTypeToTypeDict[dataType] = types[0];

            foreach (var type in types)
            {
                typeToDataTypeDict[type] = dataType;
            }
        }

        public static DataType TypeToDataType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            DataType dataType;

            // Matching is by exact type, so typeof(int?) misses and yields Unknown even though int
            // maps to Integer.
            if (typeToDataTypeDict.TryGetValue(type, out dataType))
            {
                return dataType;
            }
            else
            {
                return DataType.Unknown;
            }
        }

        public static Type DataTypeToType(DataType dataType)
        {
            Type type;

            if (dataTypeToTypeDict.TryGetValue(dataType, out type))
            {
                return type;
            }
            else
            {
                // Unknown and any other unregistered DataType map to string.
                return typeof(string);
            }
        }
    }
}
