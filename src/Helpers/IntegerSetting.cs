/*
 * Holds a bounded integer setting that renders as an Adaptive Card number input. Values from a
 * submitted payload are parsed and clamped into Minimum to Maximum.
 */
using System.Text.Json.Nodes;
using Microsoft.CommandPalette.Extensions.Toolkit;

namespace Olive.Helpers;

internal sealed class IntegerSetting : Setting<int>
{
    public IntegerSetting(
        string key,
        string label,
        string description,
        int defaultValue,
        int minimum,
        int maximum)
        : base(key, label, description, defaultValue)
    {
        Minimum = minimum;
        Maximum = maximum;
    }

    public int Minimum { get; }

    public int Maximum { get; }

    public string Placeholder { get; set; } = string.Empty;

    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>
        {
            { "type", "Input.Number" },
            { "title", Label },
            { "id", Key },
            { "label", Description },
            { "value", Value },
            { "placeholder", Placeholder },
            { "min", Minimum },
            { "max", Maximum },
            { "isRequired", IsRequired },
            { "errorMessage", ErrorMessage },
        };
    }

    public override void Update(JsonObject? payload)
    {
        // A payload that lacks this key leaves Value and ErrorMessage untouched.
        if (payload?[Key] is null)
        {
            return;
        }

        int parsed;
        try
        {
            parsed = payload[Key]!.GetValue<int>();
        }
        catch (InvalidOperationException)
        {
            // Fallback for a value submitted as text, such as "42", parsed with the invariant
            // culture. Text that is not an integer keeps the previous Value and sets the error
            // message.
            if (!int.TryParse(
                    payload[Key]?.GetValue<string>() ?? string.Empty,
                    System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out parsed))
            {
                ErrorMessage = $"Enter a number between {Minimum.ToString(System.Globalization.CultureInfo.InvariantCulture)} and {Maximum.ToString(System.Globalization.CultureInfo.InvariantCulture)}.";
                return;
            }
        }

        // Numbers out of range are clamped rather than rejected: with a range of 30 to 100, 250
        // becomes 100 and 5 becomes 30.
        Value = Math.Clamp(parsed, Minimum, Maximum);
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Emits a JSON member fragment with an unquoted number, for example "Olive.ResultCount": 50.
    /// </summary>
    public override string ToState() => $"\"{Key}\": {Value}";
}
