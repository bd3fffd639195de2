/*
 * Renders the static help page for the dashboard at /help/helpdashboard inside the main layout.
 * The page has no state and takes no parameters. BuildRenderTree writes a heading, then a row that
 * holds the shared help menu beside a fixed block of markup. That markup describes the dashboard
 * cards and the Import Files box, and its Next link leads on to the importing help page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// With the layout and route attributes, the router shows this component wrapped in MainLayout
    /// whenever the browser asks for /help/helpdashboard.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helpdashboard")]
    public class HelpDashboard : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            // The row div stays open across the menu and the content column so the two sit side by
            // side as Bootstrap columns, and the CloseElement at the end of the method closes it.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            // The help menu is opened and closed with no parameters set, so it renders with its
            // own defaults.
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // Both cards form one markup string, so Blazor emits them as raw HTML and never diffs
            // inside them; changing the help text means editing this string.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Dashboard</h6></div>\r\n            <div class=\"card-body\"><p>Click on the <i class=\"fas fa-tachometer-alt\"></i> <span>Dashboard</span> main menu option to view the dashboard, which gives an overview of the devices, alarms and locations of the last 30 days. The dashboard shows the following:</p>\r\n                <p>1. <b>Total Devices</b> - The number of devices stored in BreatheXS.</p>\r\n                <p>2. <b>Alarms</b> - The number of alarms that have been triggered in the last 30 days.</p>\r\n                <p>3. <b>Alarms Overview</b> - The alarms of the last 30 days. Click on <b>View More</b> to view all the alarms.</p>\r\n                <p>4. <b>Location Overview</b> - A map showing the location of each device. Hover over a device to view its latest readings.</p></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Import Files</h6></div>\r\n            <div class=\"card-body\"><p>The <b>Import Files</b> box on the dashboard is used to <a href=\"/help/helpimporting\">import files</a> from the devices. After the files have been imported, the dashboard will refresh showing the latest data.</p>\r\n                <a href=\"help/helpimporting\" class=\"d-none d-sm-inline-block btn btn-sm btn-primary shadow-sm\">Next</a></div></div></div>");
            __builder.CloseElement();
        }
    }
}
