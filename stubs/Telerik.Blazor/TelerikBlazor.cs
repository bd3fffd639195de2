// Stands in for Telerik UI for Blazor (commercial, not served): the service registration,
// the MapLayersType enum and small internal helpers shared by the stand-in components.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components.Forms;

namespace Telerik.Blazor
{
    /// <summary>Kind of a TelerikMap layer.</summary>
    public enum MapLayersType
    {
        Tile,
        Marker
    }

    /// <summary>Reads a named property (e.g. TextField, ValueField, TitleField) from a data item.</summary>
    internal static class FieldReader
    {
        public static object? Read(object? item, string? field, Type? declaredType = null)
        {
            if (item is null || string.IsNullOrEmpty(field))
            {
                return null;
            }

            var property = item.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance)
                ?? FindOnInterfaces(declaredType, field);
            return property?.GetValue(item);
        }

        private static PropertyInfo? FindOnInterfaces(Type? declaredType, string field)
        {
            if (declaredType is null)
            {
                return null;
            }

            return declaredType.GetProperty(field)
                ?? declaredType.GetInterfaces().Select(i => i.GetProperty(field)).FirstOrDefault(p => p is not null);
        }

        public static string Text(object? value) => value switch
        {
            null => string.Empty,
            double[] { Length: >= 2 } pair => FormattableString.Invariant($"{pair[0]}, {pair[1]}"),
            string s => s,
            IEnumerable items => string.Join(", ", items.Cast<object?>()),
            _ => Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty
        };
    }

    /// <summary>Lets the inputs take part in an enclosing EditForm, as bound inputs do.</summary>
    internal static class EditContextHelper
    {
        public static void NotifyChanged<T>(EditContext? editContext, Expression<Func<T>>? valueExpression)
        {
            if (editContext is not null && valueExpression is not null)
            {
                editContext.NotifyFieldChanged(FieldIdentifier.Create(valueExpression));
            }
        }

        public static string CssClass<T>(string? cssClass, EditContext? editContext, Expression<Func<T>>? valueExpression)
        {
            var fieldClass = editContext is not null && valueExpression is not null
                ? editContext.FieldCssClass(FieldIdentifier.Create(valueExpression))
                : string.Empty;
            return string.Join(' ', new[] { cssClass, fieldClass }.Where(c => !string.IsNullOrWhiteSpace(c)));
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        /// <summary>Registers Telerik UI for Blazor. The stand-in components need no services.</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            return services;
        }
    }
}
