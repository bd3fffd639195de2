/*
 * Renders a fixed not-found page with a link back to the site root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BreatheXs.Blazor.Pages;

public class _404 : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // One static markup frame with nothing bound, so the page is the same on every render.
        builder.AddMarkupContent(0, "<div class=\"text-center\"><div class=\"error mx-auto\" data-text=\"404\">404</div>\r\n    <p class=\"lead text-gray-800 mb-5\">Page Not Found</p>\r\n    <p class=\"text-gray-500 mb-0\">It looks like you found a glitch &#128577;</p>\r\n    <a href=\"/\">&larr; Back to Dashboard</a></div>");
    }
}
