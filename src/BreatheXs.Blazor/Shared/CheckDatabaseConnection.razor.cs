/*
 * Checks the database connection once, when the component is initialized. If the check fails it
 * renders the RedirectToSettings component; with a working connection it renders nothing.
 */
using BreatheXs.Core.Repositories;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace BreatheXs.Blazor.Shared;

public class CheckDatabaseConnection : ComponentBase
{
    [Inject]
    private ILogger<CheckDatabaseConnection> logger { get; set; } = default!;

    [Inject]
    private IGenericRepository genericRepository { get; set; } = default!;

    private bool databaseConnection;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!databaseConnection)
        {
            builder.OpenComponent<RedirectToSettings>(0);
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        // Runs before the first render, so the result is already in place when BuildRenderTree
        // first runs.
        databaseConnection = genericRepository.ConnectToDatabase();
    }
}
