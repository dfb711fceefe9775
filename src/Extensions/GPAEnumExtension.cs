using System.ComponentModel;
using System.Reflection;
namespace ValleVia.Extensions;

public static class GPAEnumExtension
{
    /// <summary>
    /// Returns the Description attribute of an enum value.
    /// If no Description is found, returns value.ToString().
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        // Only reachable when called statically with null; an extension call on a null boxed enum
        // lands here too.
        if (value == null)
            return string.Empty;

        // Get the field info for this enum value
        FieldInfo? field = value.GetType().GetField(value.ToString());

        // If no field found, fallback to string
        if (field == null)
            return value.ToString();

        // Try to get DescriptionAttribute
        DescriptionAttribute? attr = field.GetCustomAttribute<DescriptionAttribute>();

        // Return Description or fallback
        return attr?.Description ?? value.ToString();
    }
}
