// Stands in for the maker's GALMEZA.Utilities hex helpers: HexUtilities, HexMessageUtilities and
// StringUtilities.HexStringToSpan.
using System.Globalization;

namespace GALMEZA.Utilities;

/// <summary>
/// Checks and formats hexadecimal data texts.
/// </summary>
public static class HexUtilities
{
    /// <summary>
    /// Checks whether a text is hexadecimal data: hex digits, optionally after "0x".
    /// </summary>
    /// <param name="value">The text.</param>
    /// <returns>True if the text is hexadecimal data, false otherwise.</returns>
    public static bool IsHexDataCandidate(string value)
    {
        var digits = StripPrefix(value);
        return digits.Length > 0 && digits.All(Uri.IsHexDigit);
    }

    /// <summary>
    /// Formats a hexadecimal data text: upper case digits, no "0x" prefix.
    /// </summary>
    /// <param name="value">A text for which <see cref="IsHexDataCandidate"/> is true.</param>
    /// <returns>The formatted text.</returns>
    public static string FormatValidHexValue(string value)
    {
        if (!IsHexDataCandidate(value)) throw new FormatException($"'{value}' is not hexadecimal data.");
        return StripPrefix(value).ToUpperInvariant();
    }

    private static string StripPrefix(string value)
    {
        var text = value?.Trim() ?? string.Empty;
        return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? text[2..] : text;
    }
}

/// <summary>
/// Checks and formats message texts: bytes written as hexadecimal pairs.
/// </summary>
public static class HexMessageUtilities
{
    private static readonly char[] Separators = [' ', ',', '-', '\t'];

    /// <summary>
    /// Checks whether a text is a message: one or more bytes of one or two hex digits, separated by spaces,
    /// commas or dashes.
    /// </summary>
    /// <param name="value">The text.</param>
    /// <returns>True if the text is a message, false otherwise.</returns>
    public static bool IsMessageData(string value)
    {
        var bytes = Split(value);
        return bytes.Length > 0 && bytes.All(b => b.Length <= 2 && b.All(Uri.IsHexDigit));
    }

    /// <summary>
    /// Formats a message: each byte as two upper case hex digits, separated by one space.
    /// </summary>
    /// <param name="value">A text for which <see cref="IsMessageData"/> is true.</param>
    /// <returns>The formatted message.</returns>
    public static string FormatValidMessageValue(string value)
    {
        if (!IsMessageData(value)) throw new FormatException($"'{value}' is not a message.");
        return string.Join(' ', Split(value).Select(b => b.PadLeft(2, '0').ToUpperInvariant()));
    }

    private static string[] Split(string value)
    {
        return (value ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
    }
}

/// <summary>
/// Converts texts.
/// </summary>
public static class StringUtilities
{
    /// <summary>
    /// Writes the bytes of a hexadecimal text (spaces allowed between pairs) into a span, from its start.
    /// </summary>
    /// <param name="hex">The hexadecimal text, two digits per byte.</param>
    /// <param name="destination">The span written into.</param>
    /// <exception cref="FormatException">The text is not pairs of hex digits.</exception>
    /// <exception cref="ArgumentException">The bytes do not fit in the span.</exception>
    public static void HexStringToSpan(string hex, Span<byte> destination)
    {
        ArgumentNullException.ThrowIfNull(hex);

        var digits = string.Concat(hex.Where(c => !char.IsWhiteSpace(c)));
        if (digits.Length % 2 != 0) throw new FormatException($"'{hex}' is not pairs of hex digits.");
        if (digits.Length / 2 > destination.Length)
            throw new ArgumentException($"'{hex}' holds {digits.Length / 2} bytes, the span only {destination.Length}.", nameof(destination));

        for (var i = 0; i < digits.Length / 2; i++)
        {
            destination[i] = byte.Parse(digits.AsSpan(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
