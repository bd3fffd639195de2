/*
 * Returns the Name of an enum value's Display attribute. A value that is not a named member makes
 * First throw. A member without the attribute throws on the null access.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Jalmebex.Particulates.Extensions;

public static class EnumExtensions
{
    public static string GetDisplayName(this Enum enumType)
    {
        return enumType.GetType().GetMember(enumType.ToString())
                       .First()
                       .GetCustomAttribute<DisplayAttribute>()!.Name!;
    }
}
