using System;

namespace MobileClient.Data
{
    /// <summary>
    /// Represents a field of a DataReader.
    /// </summary>
    public class DataReaderField
    {
        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        public DataType Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the DataReaderField class with the specified name and type.
        /// </summary>
        public DataReaderField(string name, DataType type)
        {
            // Neither the name nor the type is validated; a null name is accepted.
            Name = name;
            Type = type;
        }
    }
}
