/*
 * Builds the app's root render tree by hand: a cascading modal host wraps the router, which
 * renders each matched route through an authorization-aware view in MainLayout and renders _404
 * inside the same layout for unknown paths.
 */
using Blazored.Modal;
using BreatheXs.Blazor.Pages;
using BreatheXs.Blazor.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BreatheXs.Blazor;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–12 are fixed literals so the renderer's diffing can match frames
        // between renders; keep them constant and unique.
        builder.OpenComponent<CascadingBlazoredModal>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(modalContent =>
        {
            modalContent.OpenComponent<Router>(2);
            // Routable pages are discovered from the assembly that contains Program.
            modalContent.AddAttribute(3, "AppAssembly", typeof(Program).Assembly);
            modalContent.AddAttribute(4, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
            {
                found.OpenComponent<AuthorizeRouteView>(5);
                found.AddAttribute(6, "RouteData", routeData);
                // Pages without their own layout fall back to MainLayout.
                found.AddAttribute(7, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
            }));
            modalContent.AddAttribute(8, "NotFound", (RenderFragment)(notFound =>
            {
                notFound.OpenComponent<LayoutView>(9);
                notFound.AddAttribute(10, "Layout", typeof(MainLayout));
                notFound.AddAttribute(11, "ChildContent", (RenderFragment)(layoutContent =>
                {
                    // Unmatched URLs render _404 wrapped in MainLayout.
                    layoutContent.OpenComponent<_404>(12);
                    layoutContent.CloseComponent();
                }));
                notFound.CloseComponent();
            }));
            modalContent.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
