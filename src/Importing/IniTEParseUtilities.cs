/*
 * Converts text from older model data into typed values, falling back to a caller-given default or
 * throwing. Both public overloads funnel into one private parser that returns strings as they are,
 * sends booleans through an integer-to-bool helper and parses other types with a generic TryParse
 * extension. Empty or unparseable input always goes through one default-or-throw rule.
 */
using System;
using GALMEZA.CommonModels;
using GALMEZA.Extensions;

namespace GALMEZA.TestExecutive.Importing
{
    public static class IniTEParseUtilities
    {
        public static object ParseOldModelString(string value, DataType dataType, object defaultValue = null,
            bool isRequired = true)
        {
            return ParseOldModelString(value, dataType.GetDataTypeType(), defaultValue, isRequired);
        }

        public static TValue ParseOldModelString<TValue>(string value, TValue defaultValue = default,
            bool isRequired = true)
        {
            // A default TValue is boxed before the call, so for value types the cast back succeeds
            // even when the default is returned.
            return (TValue) ParseOldModelString(value, typeof(TValue), defaultValue, isRequired);
        }

        private static object ParseOldModelString(string value, Type type, object defaultValue, bool isRequired)
        {
            if (string.IsNullOrEmpty(value))
            {
                return ReturnDefaultValue(defaultValue, type, isRequired);
            }

            if (type == typeof(string))
            {
                return value;
            }

            if (type == typeof(bool))
            {
                // Booleans skip the general TryParse and go through the integer-based helper.
                if (!value.TryParseIntToBool(out bool result))
                {
                    return ReturnDefaultValue(defaultValue, type, isRequired);
                }

                return result;
            }

            if (!value.TryParse(type, out var valueObj))
            {
                return ReturnDefaultValue(defaultValue, type, isRequired);
            }

            return valueObj;
        }

        private static object ReturnDefaultValue(object defaultValue, Type type, bool isRequired)
        {
            // With isRequired true, empty or unparseable input throws InvalidOperationException
            // naming the target type; otherwise defaultValue comes back, possibly null.
            if (!isRequired)
            {
                return defaultValue;
            }

            throw new InvalidOperationException($"Value cannot be parsed to a value '{type.Name}'.");
        }
    }
}
