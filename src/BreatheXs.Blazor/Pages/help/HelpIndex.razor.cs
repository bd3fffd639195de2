/*
 * Renders the landing page of the help section. It shows an introduction card and a navigation
 * card that lists the main menu options, each linking to its own help page, and ends with a Next
 * button that leads to the license help page. Like the other help pages it holds no state, so the
 * output is the same on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// Any link that hard-codes this path stops working if the path changes.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helpindex")]
    public class HelpIndex : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence numbers 0 to 5 follow the same pattern as the sibling help pages. Keeping
            // them constant lets the renderer diff this page cheaply, and the line breaks in the
            // markup strings are emitted as text.
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            // HelpMenu is opened and closed with no attributes, so it receives no parameters from
            // this page.
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // The links are plain anchors that the Blazor router intercepts for in-app navigation,
            // so each href needs a matching route attribute on some page. The icons use Font
            // Awesome classes, and the display classes hide the Next button on extra-small
            // screens.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">BreatheXS Introduction</h6></div>\r\n            <div class=\"card-body\"><div class=\"row\"><p>BreatheXS is a software application that is used to <a href=\"/help/helpdevices\">configure</a> and <a href=\"/help/helplivedata\">gather data</a> from Jalmebex Air XS <a href=\"/help/helpdevices\">devices</a>. All data gathered from the devices are stored into a database and can be <a href=\"/help/helpdataanalysis\">analysed</a> at a later date.</p>\r\n                    <p>Built into the BreatheXS software is an option to record and store live data from AirXS devices.</p>\r\n                    <p>The user can choose to <a href=\"/help/helpdataanalysis\">graph</a> individual or multiple devices and view any <a href=\"/help/alarms\">alarms</a> that have been triggered.</p></div></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Navigation</h6></div>\r\n            <div class=\"card-body\"><p>When the BreatheXS software is loaded for the first time, the following screen is displayed:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/breatheempty.png\" width=\"600\"></p>\r\n                <p>There are six main options to choose on the main menu that is placed on the left hand side and below is a description of each menu option.</p>\r\n                <p>1. <a href=\"/help/helpdashboard\"><i class=\"fas fa-tachometer-alt\"></i> Dashboard</a> - Click on this option to view the Dashboard which gives an overview of the devices, alarms, readings and locations. It is also used to <a href=\"help/helpimporting\">import files</a> from devices.</p>\r\n                <p>2. <a href=\"/help/helpdevices\"><i class=\"fas fa-window-restore\"></i> Devices</a> - Click this menu option to add, edit and configure devices.</p>\r\n                <p>3. <a href=\"/help/helplivedata\"><i class=\"fas fa-chart-line\"></i> Live Data</a> - Click on this menu option to record live data from up to 10 AirXD devices.</p>\r\n                <p>4. <a href=\"/help/helpdataanalysis\"><i class=\"fas fa-chart-bar\"></i> Data Analysis</a> - Click on this menu option to graph single or multiple devices.</p>\r\n                <p>5. <a href=\"/help/helpexport\"><i class=\"fas fa-fw fa-file-excel\"></i> Export</a> - Click on this menu option to export BreatheXS data into CSV format.</p>\r\n                <p>6. <a href=\"/help/helpsettings\"><i class=\"fas fa-cog\"></i> Settings</a> - Click this menu option to alter the settings of the Breathe software.</p>\r\n                <a href=\"help/helplicense\" class=\"d-none d-sm-inline-block btn btn-sm btn-primary shadow-sm\">Next</a></div></div></div>");
            // Closes the row div that was opened at sequence 1; the markup block above is its last
            // child.
            __builder.CloseElement();
        }
    }
}
