// Stands in for the maker's GALMEZA.Extensions string extensions: parsing text into typed values.
using System.Globalization;

namespace GALMEZA.Extensions;

/// <summary>
/// Parses text into typed values.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Parses an integer text as a boolean: zero is false, any other integer is true.
    /// </summary>
    /// <param name="value">The text.</param>
    /// <param name="result">The parsed value.</param>
    /// <returns>True if the text is an integer, false otherwise.</returns>
    public static bool TryParseIntToBool(this string value, out bool result)
    {
        result = false;
        if (!int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) return false;

        result = number != 0;
        return true;
    }

    /// <summary>
    /// Parses a text into a value of the given type (text, boolean, enum or any convertible type), with the
    /// invariant culture.
    /// </summary>
    /// <param name="value">The text.</param>
    /// <param name="type">The type to parse into.</param>
    /// <param name="result">The parsed value, or null.</param>
    /// <returns>True if the text was parsed, false otherwise.</returns>
    public static bool TryParse(this string value, Type type, out object result)
    {
        ArgumentNullException.ThrowIfNull(type);

        result = null;
        if (value == null) return false;
        if (type == typeof(string))
        {
            result = value;
            return true;
        }

        var targetType = Nullable.GetUnderlyingType(type) ?? type;
        var text = value.Trim();
        if (targetType == typeof(bool))
        {
            if (!bool.TryParse(text, out var boolValue)) return false;
            result = boolValue;
            return true;
        }
        if (targetType.IsEnum)
        {
            if (!Enum.TryParse(targetType, text, true, out var enumValue)) return false;
            result = enumValue;
            return true;
        }

        try
        {
            result = Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            return false;
        }
    }
}
