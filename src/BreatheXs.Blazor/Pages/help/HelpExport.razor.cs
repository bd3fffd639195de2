/*
 * Renders a help page with fixed content that explains how to export recorded sensor data to CSV.
 * The page has no parameters, state or event handlers, so every render produces the same tree: a
 * heading, then a row that holds the shared help menu beside one content card.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// The layout attribute places the page inside the main layout, and the route attribute
    /// registers the path that the router matches to show it.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helpexport")]
    public class HelpExport : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The integers passed to the builder are sequence numbers that the renderer uses to
            // pair frames between renders. They rise in source order and must stay constant, so
            // new content needs its own fixed number rather than numbers computed at run time.
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // The whole card body is one static markup string, so changing the steps or the image
            // means editing this literal. The backslashes in the Windows folder path are doubled
            // only because of C# escaping.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Export Data</h6></div>\r\n            <div class=\"card-body\"><p>To export the data from BreatheXS into CSV file format for use with apps such as Excel, please follow the steps below:</p>\r\n                <p>1. Select the devices that you wish to export the data for, by clicking on the <b>Devices</b> drop down box and selecting the device or devices.</p>\r\n                <p>2. After selecting the devices, it is now time to select each sensor that is to be exported. Click on the <b>Sensors</b> drop down box and select the relevant sensors or sensors.</p>\r\n                <p>3. The next step is to choose the date range of the export by selecting the <b>Start Date</b> and <b>End Date</b> by clicking on the boxes and using the calendar to select the relevant dates.</p>\r\n                <p>4. To finish exporting the data click on the <b>Actions</b> button and click on <b>Export to CSV</b> button as shown below:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/exportdatabutton.png\"></p>\r\n                <p>The data will then be exported into the following directories:</p>\r\n                <ul><li><b>Windows</b> - C:\\ProgramData\\BreatheXS\\Data</li>\r\n                    <li><b>Mac</b> - $UserDirectory\\.local\\share\\BreatheXS\\Data</li></ul></div></div></div>");
            __builder.CloseElement();
        }
    }
}
