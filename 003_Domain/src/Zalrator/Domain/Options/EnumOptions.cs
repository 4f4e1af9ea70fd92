/*
 * Converts enums to SettingOption lists and back, using each member's integer value as the
 * option's Value string. ToSettingOptions builds the list, ParseValue turns a Value back into an
 * enum member, and FindOption finds the option for an enum value. All three use the same
 * Convert.ToInt32 string form, so Value strings from one can be read by the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations;


namespace Zalrator.Domain.Options;

public static class EnumOptions
{
    public static List<SettingOption> ToSettingOptions<TEnum>(
        Func<TEnum, string>? displaySelector = null,
        bool useDisplayAttribute = true)
        where TEnum : struct, Enum
    {
        var list = new List<SettingOption>();

        foreach (var v in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
        {
            var rawName = v.ToString();
            var display = rawName;

            if (useDisplayAttribute)
            {
                var member = typeof(TEnum).GetMember(rawName).FirstOrDefault();
                var attr = member?.GetCustomAttribute<DisplayAttribute>();
                // A Display attribute's Name replaces the member name only when it is not blank,
                // and a supplied displaySelector then overrides both.
                if (!string.IsNullOrWhiteSpace(attr?.Name))
                    display = attr!.Name!;
            }

            if (displaySelector != null)
                display = displaySelector(v);

            list.Add(new SettingOption
            {
                Display = display,
                Value = Convert.ToInt32(v).ToString()   // ✅ 用 int 當 value
            });
        }

        return list;
    }

    public static TEnum ParseValue<TEnum>(string optionValue, TEnum @default = default)
        where TEnum : struct, Enum
    {
        // Non-numeric text, or an integer that TEnum does not define, returns the default. For
        // example, "7" on an enum with no member 7 returns @default.
        if (int.TryParse(optionValue, out var n) && Enum.IsDefined(typeof(TEnum), n))
            return (TEnum)Enum.ToObject(typeof(TEnum), n);

        return @default;
    }

    public static SettingOption? FindOption<TEnum>(IEnumerable<SettingOption> options, TEnum value)
        where TEnum : struct, Enum
    {
        var target = Convert.ToInt32(value).ToString();
        return options.FirstOrDefault(o => o.Value == target);
    }
}
