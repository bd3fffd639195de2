/*
 * Renders a help page with fixed content that describes how to import device files from the
 * dashboard. It uses the same heading, help menu and card frame as the sibling help pages, and
 * nothing changes between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// The route attribute is what lets the router reach this page, and the layout attribute draws
    /// it inside the main layout.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helpimporting")]
    public class HelpImporting : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            // The row div opened here stays open across both the menu and the card, so the two sit
            // as columns in one row until the matching close call below.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // Escaped quotes in this string mark the file extension in the visible text. Both
            // screenshots load from the site's image folder by root-relative paths.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Importing Files</h6></div>\r\n            <div class=\"card-body\"><p>To import an \"axs\" file from an AirXS device please follow the steps below:</p>\r\n                <p>1. Click on the Dashboard main menu option.</p>\r\n                <p>2. In the dashboard page click on the <b>Drop files here, or click to import...</b>.</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/importfiles.png\"></p>\r\n                <p>3. An open file dialog will then be displayed, where you can choose what files to import.</p>\r\n                <p>4. Chose the files to be imported and the click on <b>Open</b> on the open file dialog.</p>\r\n                <p>5. Each file will then be imported into the BreatheXS and a notification will be displayed stating if the file import was successful or not.</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/fileimportsuccess.png\"></p>\r\n                <p>6. After the files have been imported, the dashboard will refresh showing the latest data.</p></div></div></div>");
            __builder.CloseElement();
        }
    }
}
