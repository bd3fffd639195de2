/*
 * Renders a help page with fixed content that walks through buying a license and entering its key
 * on the settings screen, then links on to the settings help page. It shares the heading,
 * help-menu row and card layout of the other help pages and keeps no state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace BreatheXs.Blazor.Pages.help
{
    /// <summary>
    /// The page is reached at this route path and drawn inside the main layout.
    /// </summary>
    [LayoutAttribute(typeof(Shared.MainLayout))]
    [RouteAttribute("/help/helplicense")]
    public class HelpLicense : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        ///Renders the component.
        ///</summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Help</h1></div>\r\n\r\n");
            // Opening the row before the menu and closing it last keeps the menu and the card side
            // by side. The builder requires every open call to be matched by a close call in
            // nesting order.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            __builder.OpenComponent<BreatheXs.Blazor.Shared.HelpMenu>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            // The card content is one static markup string, with step screenshots loaded from the
            // image folder and a Next anchor to the settings help. The renderer inserts it as a
            // single markup frame instead of separate elements, so editing the text needs no other
            // code change.
            __builder.AddMarkupContent(5, "<div class=\"col-xl-10 col-lg-10\"><div class=\"card shadow mb-4\"><div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">License</h6></div>\r\n            <div class=\"card-body\"><p>When BreatheXS is installed onto the computer it should automatically generates a 30-day demo license. In order to purchase a new license, please follow the steps below:</p>\r\n                <p>1. On the main menu click on the <i class=\"fas fa-cog\"></i> <span>Settings</span> option and the following screen will then be displayed.</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/license.png\" width=\"600\"></p>\r\n                <p>2. Click on the <b>Actions</b> button and select <b>Purchase New License</b> as shown below:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/requestnewlicense.png\"></p>\r\n                <p>3. A webpage will then be displayed, allowing you to purchase a new license as shown below:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/purchasenewlicense.png\"></p>\r\n                <p>3. After purchasing the new license, an email will be sent to yourself confirming the purchase and the new license key.</p>\r\n                <p>4. Paste the new license key into the relevant textbox, as shown below:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/enterlicensekey.png\"></p>\r\n                <p>5. Click on the <b>Action</b> button in the top right hand corner and select <b>Save Settings</b> as shown below:</p>\r\n                <p><img class=\"img-responsive\" src=\"/img/savesettings.png\"></p>\r\n                <p>6. BreatheXS is now fully licensed but the  app needs configuring before it can be used.</p>\r\n                <a href=\"help/helpsettings\" class=\"d-none d-sm-inline-block btn btn-sm btn-primary shadow-sm\">Next</a></div></div></div>");
            __builder.CloseElement();
        }
    }
}
