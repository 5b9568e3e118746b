using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Extensions;
using GALMEZA.CommonModels.Test_Executive;
using GALMEZA.Extensions;
using GALMEZA.Utilities;

namespace GALMEZA.TestExecutive.Importing.Utilities;

/// <summary>
/// Turns imported text into typed values, using defaults or exceptions when parsing fails.
/// </summary>
public static class TEParseUtilities
{

    /// <summary>
    /// Gets the DB DataType-parsed value from a string input based on the data type.
    /// Default value is given when parsing fails.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="type"></param>
    /// <param name="isImportedValue">whether the value is from an imported input. If true, import default value is used.</param>
    /// <param name="considerSpecialTypes">Whether to validate special types and replace invalid values with their default value.</param>
    /// <param name="defaultValue">value to return when parsing fails.</param>
    /// <returns>a value in specific data type format</returns>
    public static object GetParsedDataTypedValueOrDefault(string value, DataType type, bool isImportedValue, bool considerSpecialTypes, object? defaultValue = null)
    {
        //string special cases 
        if (string.IsNullOrEmpty(value) && IsEmptyStringValid(type) && !IsEmptyValueOverridable(type))
        {
            // Empty message text is kept as is, except for descriptions, which go on to parsing
            // and defaults.
            return string.Empty;
        }

        object? returnedValue;
        var hasParsed = value.TryParse(type.GetDataTypeType()!, out var parsedValue);
        // When parsing fails and no default is given, this is null, and the special-type check
        // below would then throw on ToString.
        returnedValue = hasParsed ? parsedValue! : defaultValue!;

        // Message values are reformatted, and user messages must be file paths; invalid entries
        // become the type's default text.
        if (considerSpecialTypes && IsSpecialType(type))
        {
            returnedValue = GetSpecialTypeUpdatedValue(returnedValue.ToString()!, type, isImportedValue);
        }

        return returnedValue ?? string.Empty;
    }

    private static bool IsSpecialType(DataType dataType)
    {
        // Hex is not listed, so the hex branch further down is never reached from here.
        return dataType == DataType.Message || dataType == DataType.UserMessage;
    }

    private static bool IsEmptyStringValid(DataType dataType)
    {
        return dataType == DataType.MessageName || dataType == DataType.MessageDescription || dataType == DataType.Message || dataType == DataType.UserMessage;
    }

    private static bool IsEmptyValueOverridable(DataType dataType)
    {
        return dataType == DataType.MessageDescription;
    }

    /// <summary>
    /// Unhandled types pass through unchanged.
    /// </summary>
    private static string GetSpecialTypeUpdatedValue(string value, DataType dataType, bool isImportingValue)
    {
        if (dataType == DataType.Message)
        {
            return GetValidMessageStr(value, isImportingValue);
        }
        else if (dataType == DataType.Hex)
        {
            return GetValidHexStr(value, isImportingValue);
        }
        else if (dataType == DataType.UserMessage)
        {
            return GetValidFilePathStr(value);
        }

        return value;
    }

    /// <summary>
    /// A lenient path check; a valid path is trimmed, otherwise the user-message default text is
    /// returned.
    /// </summary>
    private static string GetValidFilePathStr(string value)
    {
        if (FilePathUtilities.IsFilePath(value, isStrict: false))
        {
            return value.Trim();
        }
        return DataType.UserMessage.ToStringValue();
    }

    private static string GetValidMessageStr(string value, bool isImporting)
    {
        if (HexMessageUtilities.IsMessageData(value))
        {
            return HexMessageUtilities.FormatValidMessageValue(value);
        }
        // Imported values fall back to the importing default, while other values use the type's
        // plain string value.
        return isImporting ? DataType.Message.GetImportingDefaultValue() : DataType.Message.ToStringValue();
    }

    private static string GetValidHexStr(string value, bool isImporting)
    {
        if (HexUtilities.IsHexDataCandidate(value))
        {
            return HexUtilities.FormatValidHexValue(value);
        }
        return isImporting ? DataType.Hex.GetImportingDefaultValue() : DataType.Hex.ToStringValue();
    }

    /// <summary>
    /// Gets the parsed value from a string input based on the DataType value of an old model.
    /// Default value is given when parsing fails and the value is not required.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="dataType"></param>
    /// <param name="defaultValue">value to return when parsing fails.</param>
    /// <returns>a value in specific data type format</returns>
    public static object GetOldModelImportedParsedValue(string value, DataType dataType, object? defaultValue = null, bool isRequired = true)
    {
        return GetOldModelImportedParsedValue(value, dataType.GetDataTypeType()!, defaultValue, isRequired, dataType);
    }


    /// <summary>
    /// Gets the parsed typed value from a string input based on the TValue type of an old model.
    /// Default value is given when parsing fails and the value is not required.
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="value"></param>
    /// <param name="defaultValue">value to return when parsing fails.</param>
    /// <returns>a value in specific data type format</returns>
    public static TValue GetOldModelImportedParsedValue<TValue>(string value, TValue? defaultValue = default, bool isRequired = true)
    {
        return (TValue)GetOldModelImportedParsedValue(value, typeof(TValue), defaultValue, isRequired);
    }



    /// <summary>
    /// Only the DataType overload supplies definedDataType, so the empty-message rule never applies
    /// to the generic overload.
    /// </summary>
    private static object GetOldModelImportedParsedValue(string value, Type type, object? defaultValue, bool isRequired, DataType? definedDataType = null)
    {
        //string special cases
        if (string.IsNullOrEmpty(value))
        {
            //unset spare messages
            if (definedDataType is not null && IsEmptyStringValid(definedDataType.Value) && !IsEmptyValueOverridable(definedDataType.Value))
            {
                return string.Empty;
            }
            // Throws when the value is required; otherwise returns the given default, which may be
            // null.
            return ReturnDefaultValue(defaultValue, type, isRequired);
        }

        if (type == typeof(string))
        {
            return value;
        }

        //bool special cases, 
        if (type == typeof(bool))
        {
            // Booleans in old models are read as integers, so text such as "true" may fail and
            // fall back.
            if (!value.TryParseIntToBool(out var parsedValue))
            {
                return ReturnDefaultValue(defaultValue, type, isRequired);
            }
            return parsedValue;
        }


        object? returnedValue;
        var hasParsed = value.TryParse(type, out var parsedReturnedValue);
        returnedValue = hasParsed ? parsedReturnedValue! : ReturnDefaultValue(defaultValue, type, isRequired);
        // An optional value of a DataType with a null default ends up as an empty string; the
        // generic overload keeps null, which an empty string could not be cast to.
        if (definedDataType is not null) returnedValue ??= string.Empty;

        return returnedValue;
    }




    /// <summary>
    /// Returns null only when the value is optional and no default was given.
    /// </summary>
    private static object? ReturnDefaultValue(object? defaultValue, Type type, bool isRequired)
    {
        if (!isRequired)
        {
            return defaultValue;
        }

        throw new InvalidOperationException("Value cannot be parsed to a value '" + type.Name + "'.");
    }
}
