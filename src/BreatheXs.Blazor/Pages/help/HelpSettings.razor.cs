/*
 * Renders the static help page for the settings screen at /help/helpsettings inside the main
 * layout. BuildRenderTree writes a fixed heading, then a Bootstrap row that holds the shared help
 * menu and a column of cards. The cards describe the App Settings and Email Settings tabs, saving,
 * deleting the database, and what happens when the database cannot be reached. No state,
 * parameters or events are involved, and the Next link leads to the dashboard help page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// Routing places this component under MainLayout for /help/helpsettings, so changing the route
    /// string breaks any link that still points at the old address.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helpsettings")]
    public class HelpSettings : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence numbers 0 to 5 are fixed constants that Blazor compares between renders to
            // match nodes up, so within this method they must stay unique and in increasing order.
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            // The row div wraps both the help menu and the content column, so the menu renders as
            // a sibling column beside the cards.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // All five cards are one markup block that Blazor inserts as raw HTML without diffing
            // inside it; any change to the wording or the Next link happens in this string.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">App Settings</h6></div>\r\n            <div class=\"card-body\"><p>To alter the settings of BreatheXS, click on the <i class=\"fas fa-cog\"></i> <span>Settings</span> main menu option. The <b>App Settings</b> tab holds the following settings:</p>\r\n                <p>1. <b>Logging Interval</b> - How often the live data is read from each device, from 10 seconds up to 1 hour.</p>\r\n                <p>2. <b>Connection String</b> - The connection string of the MongoDB database that BreatheXS stores its data in. It is stored encrypted in the settings file.</p></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Email Settings</h6></div>\r\n            <div class=\"card-body\"><p>The <b>Email Settings</b> tab holds the settings that are used to send out the e-mail alerts of the devices: the <b>Email Address</b> the e-mails are sent from, the <b>SMTP Server</b>, its <b>Port</b>, and the <b>Username</b> and <b>Password</b> of the e-mail account. The e-mail settings are stored encrypted in the database.</p></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Save Settings</h6></div>\r\n            <div class=\"card-body\"><p>To save the settings, click on the <b>Actions</b> button in the top right hand corner and select <b>Save Settings</b>. The settings are then saved and loaded again.</p></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Delete Database</h6></div>\r\n            <div class=\"card-body\"><p>To delete all the data stored by BreatheXS, click on the <b>Actions</b> button and select <b>Delete Database</b>. A dialog will then be displayed asking you to confirm; click on <b>Yes</b> to delete the database or <b>No</b> to keep it. Once deleted, the data will not be recoverable.</p></div></div>\r\n\r\n        <div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Database Connection</h6></div>\r\n            <div class=\"card-body\"><p>If BreatheXS cannot connect to the database, each page will send you to the settings page, where a warning is displayed stating that the database could not be reached. Please check that MongoDB is installed and operational and that the <b>Connection String</b> is correct. If no database is installed, a dialog will be displayed to install the database.</p>\r\n                <a href=\"help/helpdashboard\" class=\"d-none d-sm-inline-block btn btn-sm btn-primary shadow-sm\">Next</a></div></div></div>");
            // Closes the row opened at sequence 1.
            __builder.CloseElement();
        }
    }
}
