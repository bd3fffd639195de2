// Stand-in for BlazorTable: the paging surface a Table offers its Pager (cascaded), and AddBlazorTable().
using Microsoft.Extensions.DependencyInjection;

namespace BlazorTable;

/// <summary>What a <see cref="Pager"/> needs from its enclosing table.</summary>
public interface ITable
{
    /// <summary>Zero-based index of the shown page.</summary>
    int PageNumber { get; }
    int PageSize { get; }
    /// <summary>Number of items in the table.</summary>
    int TotalCount { get; }
    /// <summary>Number of pages (at least 1).</summary>
    int TotalPages { get; }
    void FirstPage();
    void PreviousPage();
    void NextPage();
    void LastPage();
}

public static class BlazorTableServiceCollectionExtensions
{
    /// <summary>Registers BlazorTable; the components need no services, so this only keeps the app's call.</summary>
    public static IServiceCollection AddBlazorTable(this IServiceCollection services) => services;
}
