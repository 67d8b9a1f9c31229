using System;

namespace SELREVIK
{
    /// <summary>
    /// Helpers shared by the data classes.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The value to give a SQL parameter: a null becomes DBNull.Value, any other value goes as
        /// it is.
        /// </summary>
        public static object GetDataValue(object value)
        {
            return value ?? DBNull.Value;
        }
    }
}
