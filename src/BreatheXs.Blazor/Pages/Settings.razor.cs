/*
 * Runs the settings page at /settings. It loads application settings, checks the database
 * connection and, when that succeeds, loads email (SMTP) settings into two in-memory objects. It
 * then renders them as two tabbed forms whose inputs write edits straight back into those objects.
 * An Actions menu saves both objects and reloads, or clears the database after a yes/no
 * confirmation. When loading fails, a shared flag adds warning markers. It either shows a toast
 * about the connection string or opens a database install dialog, depending on whether the
 * database is reported as installed. A fixed licence-agreement card is rendered below the forms.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Blazor.Shared;
using BreatheXs.Core.Enums;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace BreatheXs.Blazor.Pages;

[Route("/settings")]
[Layout(typeof(MainLayout))]
public class Settings : ComponentBase
{
    #region Properties

    /// <summary>
    /// The injected services are assigned by the framework before OnInitializedAsync runs, so every
    /// method below can use them without null checks.
    /// </summary>
    [Inject] private IGenericRepository genericRepository { get; set; }

    [Inject] private ILogger<Settings> logger { get; set; }

    [Inject] private ISmtpService smtpService { get; set; }

    [Inject] private IEmailService emailService { get; set; }

    [Inject] private IAppSettingsService appSettingsService { get; set; }

    [Inject] private IToastService toastService { get; set; }

    [Inject] private IModalService Modal { get; set; }

    /// <summary>
    /// Starts as an empty instance so the form has an object to bind to before LoadSettingsAsync
    /// assigns the stored settings, or if loading throws.
    /// </summary>
    private IAppSettings appSettings = new AppSettings();

    /// <summary>
    /// Keeps this empty instance whenever the database connection fails, because only a successful
    /// connection replaces it with the stored SMTP settings.
    /// </summary>
    private ISmtpSettings smtpSettings = new SmtpSettings();

    /// <summary>
    /// Set by LoadSettingsAsync when the database connection check fails. It makes the render add a
    /// warning icon to the App Settings pill and an alert under the connection string input.
    /// </summary>
    private bool loadFailed = false;

    /// <summary>
    /// Static HTML for the licence-agreement card, appended as raw markup after the settings card
    /// on every render; it is never encoded or changed by the component.
    /// </summary>
    private const string EulaMarkup =
        "<div class=\"row\"><div class=\"col-xl-12 col-lg-12\"><div class=\"card shadow mb-4\">" +
        "<div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">End User Licence Agreement</h6></div>" +
        "<div class=\"card-body\">" +
        "<p>End-User Licence Agreement ('EULA') is a legal agreement between you (either an individual or a single entity) and Jalmebex Limited (JALMEBEX) in relation to the software obtained by you following the purchase of equipment from JALMEBEX. The software obtained may include associated software components, media, printed materials, and 'online' or electronic documentation ('SOFTWARE PRODUCT(S)'). By installing, copying, or otherwise using the SOFTWARE PRODUCT, you agree that you and all employees authorised by you to use the SOFTWARE PRODUCTS ('AUTHORISED USERS') are bound by the terms of this EULA. This EULA represents the entire agreement concerning the SOFTWARE PRODUCT(S) between you and JALMEBEX, and it supersedes any prior proposal, representation, or understanding between the parties. By clicking on the 'Accept' button below, you agree to the terms of this EULA which will bind you and your employees.</p>" +
        "<p>If you do not agree to the terms of this EULA, JALMEBEX does not agree to license the SOFTWARE PRODUCT to you and you must discontinue the installation process now.</p>" +
        "<p>The SOFTWARE PRODUCT is protected by copyright laws and international copyright treaties, as well as other intellectual property laws and treaties. The SOFTWARE PRODUCT is licensed (not sold) to you on the terms set out below.</p>" +
        "<p>1. GRANT OF LICENCE.</p>" +
        "<p>JALMEBEX grants to you on and subject to the terms and conditions of this agreement a non-exclusive, non-transferable licence to allow you to access and to use the SOFTWARE PRODUCT solely for your business purposes and as follows:</p>" +
        "<p>(a) Installation and Use. </p>" +
        "<p>JALMEBEX grants you the right to install and use copies of the SOFTWARE PRODUCT on any number of servers, personal computers and media on a single premises (e.g. single mine location or single business site) running a validly licensed copy of the operating system for which the SOFTWARE PRODUCT was designed.</p>" +
        "<p>The hardware and software required to run this SOFTWARE PRODUCT is specified in the user manual.</p>" +
        "<p>(b) Backup Copies. </p>" +
        "<p>You may make copies of the SOFTWARE PRODUCT as may be necessary for backup and archival purposes.</p>" +
        "<p>2. DESCRIPTION OF OTHER RIGHTS AND LIMITATIONS. </p>" +
        "<p>(a) Maintenance of Copyright Notices.</p>" +
        "<p>You must not remove or alter any copyright notices on any and all copies of the SOFTWARE PRODUCT.</p>" +
        "<p>(b) Prohibition on Distribution and Tampering with the SOFTWARE PRODUCT</p>" +
        "<p>You may not:</p>" +
        "<p>i)  distribute registered copies of the SOFTWARE PRODUCT to third parties (evaluation versions available for download from the JALMEBEX website may be freely distributed); and/or</p>" +
        "<p>ii) access all or any part of the SOFTWARE PRODUCT in order to build a product or service which competes with the SOFTWARE PRODUCT</p>" +
        "<p>(c) Prohibition on Reverse Engineering, Decompilation, and Disassembly.</p>" +
        "<p>You may not reverse engineer, decompile, or disassemble the SOFTWARE PRODUCT, except and only to the extent that such activity is expressly permitted by applicable law notwithstanding this limitation.</p>" +
        "<p>(d) Rental.</p>" +
        "<p>You may not rent, lease, or lend the SOFTWARE PRODUCT to any other individual or entity.</p>" +
        "<p>(e) Support Services.</p>" +
        "<p>JALMEBEX may provide you with support services related to the SOFTWARE PRODUCT ('SUPPORT SERVICES'). Any supplemental software code provided to you as part of the SUPPORT SERVICES shall be considered part of the SOFTWARE PRODUCT and subject to the terms and conditions of this EULA.</p>" +
        "<p>(f) Authorised Users.</p>" +
        "<p>Only Authorised Users on the Site may access the SOFTWARE PRODUCT. You may authorise as many employees as are appropriate to your business requirements to access the Software at the Site.</p>" +
        "<p>You shall use reasonable endeavours to prevent any unauthorised access to, or use of, the SOFTWARE PRODUCT and notify JALMEBEX promptly of any such unauthorised access or use.</p>" +
        "<p>(g) Rights under this EULA</p>" +
        "<p>The rights provided under this EULA are granted to you only and shall not be considered granted to any subsidiary or holding company.</p>" +
        "<p>3. TERMINATION</p>" +
        "<p>Without prejudice to any other rights or remedies, JALMEBEX may, in its sole discretion, immediately terminate this EULA if you fail to comply with the terms and conditions of this EULA. In such event, you must destroy all copies of the SOFTWARE PRODUCT in your possession and confirm the same in writing to JALMEBEX.</p>" +
        "<p>4. INTELLECTUAL PROPERTY RIGHTS</p>" +
        "<p>In using the SOFTWARE PRODUCT, you accept and acknowledge that all intellectual property rights in the SOFTWARE PRODUCT (and any copies made of the SOFTWARE PRODUCT for whatever purpose) belong and shall belong to JALMEBEX, and you shall have no rights in or to the SOFTWARE PRODUCT other than the right to use it in accordance with the terms of this EULA.</p>" +
        "<p>You acknowledge and accept that you have no right to have access to the SOFTWARE PRODUCT in source code form or in unlocked coding or with comments.</p>" +
        "<p>5. WARRANTY</p>" +
        "<p>IMPORTANT:  The SOFTWARE PRODUCT is not intended to be used as a stand-alone product. It is provided as one means of detecting strata movement and you should always rely on your own measures and validation before acting on the outputs of the SOFTWARE PRODUCT.</p>" +
        "<p>JALMEBEX warrants that:</p>" +
        "<p>a)  the SOFTWARE PRODUCT shall when properly used, perform substantially in accordance with the functions described in our user manual (providing that the SOFTWARE PRODUCT is properly used on the computer and with the operating system for which it was designed as outlined above) for a period of 90 days from the date of installation of the SOFTWARE PRODUCT (Warranty Period); and</p>" +
        "<p>b)  it shall use reasonable skill and care in the provision any services supplied under this EULA.</p>" +
        "<p>You acknowledge and accept that the SOFTWARE PRODUCT has not been designed to meet your individual business requirements and that it is your responsibility to ensure the SOFTWARE PRODUCT achieves its intended results.</p>" +
        "<p>You acknowledge and agree that the SOFTWARE PRODUCT may not be free of bugs or errors, nor uninterrupted and that the existence of minor errors in the SOFTWARE PRODUCT shall not constitute a breach of this EULA.</p>" +
        "<p>If, within the Warranty Period, you notify JALMEBEX in writing of any defect or fault in the SOFTWARE PRODUCT in consequence of which it fails to perform substantially in accordance with the functions described in the user manual, and such defect or fault does not result from you, or anyone acting under your authority, having amended the SOFTWARE PRODUCT or used it outside the terms of this EULA, for a purpose or in a context other than the purpose or context for which it was designed or in combination with any other software not provided by JALMEBEX, JALMEBEX shall, at JALMEBEX´s option, do one of the following:</p>" +
        "<p>a)  repair the Software; or</p>" +
        "<p>b)  replace the Software</p>" +
        "<p>provided you provide all the information that may be necessary to assist JALMEBEX in resolving the defect or fault, including sufficient information to enable JALMEBEX to re-create the defect or fault.</p>" +
        "<p>All other conditions, warranties or other terms which might have effect between the parties or be implied or incorporated into this licence or any collateral contract, whether by statute, common law or otherwise, are hereby excluded, including, without limitation, the implied conditions, warranties or other terms as to satisfactory quality, fitness for purpose or the use of reasonable skill and care.</p>" +
        "<p>6. LIMITATION OF LIABILITY</p>" +
        "<p>Except as expressly stated in this clause:</p>" +
        "<p>a)  JALMEBEX´s liability, whether under this EULA or any collateral contract, for loss of or damage to your tangible property caused by the negligence of JALMEBEX, its officers, employees, contractors or agents, shall not exceed the Fee paid under the Licence Agreement.</p>" +
        "<p>b)  JALMEBEX shall have no liability for any losses or damages which may be suffered by you (or any person claiming under or through you), whether  suffered directly or indirectly or are immediate or consequential arising in contract, tort, negligence or otherwise, which fall within the following categories:</p>" +
        "<p>(i) special damage even though JALMEBEX was aware of the circumstances in which such special damage could arise;</p>" +
        "<p>(ii) loss of profits, anticipated savings, business opportunity or goodwill; and</p>" +
        "<p>(iii) loss of data.</p>" +
        "<p>c)  the total liability of JALMEBEX, whether in contract, tort, negligence or otherwise and whether in connection with this licence or any collateral contract, shall in no circumstances exceed the Fee paid under the Licence Agreement and</p>" +
        "<p>d)  you accept and acknowledge that no representations were made prior to entering into this EULA. You agree that, in entering into this EULA, you did not rely on any representations (whether written or oral) of any kind or of any person other than those expressly set out in this EULA. You shall have no remedy in respect of any representation (whether written or oral) made to you on which you relied in entering into this EULA and JALMEBEX shall have no liability otherwise than pursuant to the express terms of this EULA.</p>" +
        "<p>The exclusions in this clause shall apply to the fullest extent permissible at law, but JALMEBEX does not exclude liability for death or personal injury caused by the negligence of JALMEBEX, its officers, employees, contractors or agents for fraud or any other liability which may not be excluded by law.</p>" +
        "<p>7. LAW AND JURISDICTION</p>" +
        "<p>This EULA, its subject matter or its formation (including non-contractual disputes or claims) shall be governed by and construed in accordance with English law and submitted to the exclusive jurisdiction of the English courts.</p>" +
        "</div></div></div></div>";

    #endregion

    #region Lifecycle Methods

    /// <summary>
    /// First load of the page. Because LoadSettingsAsync yields while fetching SMTP settings or
    /// showing the install dialog, the framework renders the page once before this task finishes
    /// and again when it completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await LoadSettingsAsync();
        }
        catch (Exception ex)
        {
            // Logs with the method name as the message and shows the exception text to the user in
            // an error toast, the same pattern every handler here uses.
            logger.LogError(ex, nameof(OnInitializedAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Hand-written render tree that builds the same output a Razor template would. Sequence
    /// numbers are fixed per source position so the framework can diff one render against the next;
    /// they must not be computed or reordered at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Raw markup is inserted as-is, so the page title needs no element-by-element building.
        builder.AddMarkupContent(0, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Settings</h1></div>\r\n");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-xl-12 col-lg-12");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card shadow mb-4");

        // The header and body helpers each take one outer sequence number and open a region.
        // Inside a region, numbering restarts at 0, so their internal numbers cannot clash with
        // the 0–10 used here.
        BuildCardHeader(builder, 7);
        BuildCardBody(builder, 8);

        // Closes the card, column and row divs opened above, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\r\n");
        // The licence card sits outside the settings card, as a sibling row after it.
        builder.AddMarkupContent(10, EulaMarkup);
    }

    /// <summary>
    /// Builds the tab pills and the Actions dropdown. The pills rely on the page's tab scripting
    /// via data-toggle and href targets that must match the pane ids set in BuildCardBody.
    /// </summary>
    private void BuildCardHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-header py-3 d-flex flex-row align-items-center justify-content-between");

        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "nav nav-pills card-header-pills");
        builder.AddAttribute(4, "id", "cardPill");
        builder.AddAttribute(5, "role", "tablist");
        // The two branches use different sequence numbers, 6 and 7. When loadFailed changes
        // between renders, the diff then replaces the pill markup instead of treating it as the
        // same frame.
        if (loadFailed)
        {
            builder.AddMarkupContent(6, "<li class=\"nav-item\"><a class=\"nav-link active\" id=\"appSettings-pill\" href=\"#appSettingsPill\" data-toggle=\"tab\" role=\"tab\" aria-controls=\"appSettings\" aria-selected=\"true\">App Settings <i class=\"fas fa-exclamation-triangle text-danger\"></i></a></li>");
        }
        else
        {
            builder.AddMarkupContent(7, "<li class=\"nav-item\"><a class=\"nav-link active\" id=\"appSettings-pill\" href=\"#appSettingsPill\" data-toggle=\"tab\" role=\"tab\" aria-controls=\"appSettings\" aria-selected=\"true\">App Settings</a></li>");
        }
        // The href "#emailSettingsPill" must match the id of the email pane in BuildCardBody, or
        // the pill will not switch to it.
        builder.AddMarkupContent(8, "<li class=\"nav-item\"><a class=\"nav-link\" id=\"emailSettings-pill\" href=\"#emailSettingsPill\" data-toggle=\"tab\" role=\"tab\" aria-controls=\"emailSettings\" aria-selected=\"false\">Email Settings</a></li>");
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "dropdown text-right");
        builder.AddMarkupContent(11, "<button class=\"btn btn-primary dropdown-toggle\" id=\"settingsDropDownMenu\" type=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">Actions</button>\r\n");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dropdown-menu");
        builder.AddAttribute(14, "aria-labelledby", "dropdownMenuButton");

        builder.OpenElement(15, "a");
        builder.AddAttribute(16, "class", "dropdown-item");
        // Creating the callback with this as receiver makes the component re-render once
        // SaveSettingsAsync's task completes, so reloaded values and loadFailed appear without an
        // explicit StateHasChanged.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettingsAsync));
        builder.AddMarkupContent(18, "<i class=\"fas fa-save\"></i> Save Settings");
        builder.CloseElement();

        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "class", "dropdown-item");
        // The delete handler asks for confirmation itself, so this menu item starts the flow
        // directly.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteDatabaseAsync));
        builder.AddMarkupContent(22, "<i class=\"fas fa-trash-alt\"></i> Delete Database");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the two tab panes. The app pane is shown first ("active show"), and the email pane is
    /// hidden until its pill is clicked.
    /// </summary>
    private void BuildCardBody(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-body");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tab-content");
        builder.AddAttribute(4, "id", "cardPillContent");

        // App settings tab
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tab-pane fade active show");
        builder.AddAttribute(7, "id", "appSettingsPill");
        builder.AddAttribute(8, "role", "tabpanel");
        builder.AddAttribute(9, "aria-labelledby", "appSettings-pill");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "form-group");
        builder.AddMarkupContent(12, "<label for=\"serNo\">Logging Interval</label>\r\n");
        builder.OpenElement(13, "select");
        builder.AddAttribute(14, "class", "form-control");
        // Value plus onchange plus SetUpdatesAttributeName is the expansion of a two-way bind. The
        // select shows LoggingInterval, and a change parses the chosen option text to int with the
        // current culture before assigning it.
        builder.AddAttribute(15, "value", BindConverter.FormatValue(appSettings.LoggingInterval, culture: null));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => appSettings.LoggingInterval = value, appSettings.LoggingInterval, null));
        // Tells the renderer that onchange updates the value attribute, so the DOM value is kept
        // in step with the bound property rather than being overwritten with a stale one.
        builder.SetUpdatesAttributeName("value");
        if (appSettings != null)
        {
            // Each LoggingIntervals entry becomes one option, with Key as visible text and Value
            // as the submitted value. Reusing sequences 17–19 on every iteration is expected for a
            // loop, since they mark one source position.
            foreach (var interval in appSettings.LoggingIntervals)
            {
                builder.OpenElement(17, "option");
                builder.AddAttribute(18, "value", interval.Value);
                builder.AddContent(19, interval.Key);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "form-group");
        builder.AddMarkupContent(22, "<label for=\"ConnectionString\">Connection String</label>\r\n");
        builder.OpenElement(23, "input");
        builder.AddAttribute(24, "id", "ConnectionString");
        builder.AddAttribute(25, "type", "text");
        builder.AddAttribute(26, "class", "form-control");
        builder.AddAttribute(27, "value", BindConverter.FormatValue(appSettings.ConnectionString, culture: null));
        // The connection string is edited as free text. The new value only takes effect through
        // SaveSettingsAsync, which stores it and then re-tests the connection by reloading.
        builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => appSettings.ConnectionString = value, appSettings.ConnectionString, null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // Shown together with the pill icon whenever the last load could not connect. A later
        // successful save and reload clears it.
        if (loadFailed)
        {
            builder.AddMarkupContent(29, "<div class=\"alert alert-danger\" role=\"alert\">\r\n    Connection String Error - Could not connect to the database, please check MongoDB is installed and operational.\r\n</div>");
        }
        builder.CloseElement();

        builder.CloseElement();

        // Email settings tab
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "tab-pane fade");
        builder.AddAttribute(32, "id", "emailSettingsPill");
        builder.AddAttribute(33, "role", "tabpanel");
        builder.AddAttribute(34, "aria-labelledby", "emailSettings-pill");
        // The email fields are rendered only when smtpSettings is non-null; if the SMTP service
        // returns null, the pane stays empty rather than throwing.
        if (smtpSettings != null)
        {
            // Each call gets its own outer sequence number (35, 36, 48, 49), and BuildTextField
            // opens a region under it. Adding a field therefore needs a new unused number here.
            BuildTextField(builder, 35, "emailAddress", "Email Address", "text",
                smtpSettings.SendEmailAddress, value => smtpSettings.SendEmailAddress = value);
            BuildTextField(builder, 36, "smtpServer", "SMTP Server", "text",
                smtpSettings.SmtpServer, value => smtpSettings.SmtpServer = value);

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "form-group");
            builder.AddMarkupContent(39, "<label for=\"port\">Port</label>\r\n");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "class", "form-control");
            builder.AddAttribute(42, "type", "number");
            builder.AddAttribute(43, "min", "1");
            // The min and max attributes only constrain the browser input: 1 up to int.MaxValue,
            // that is 2147483647. The binder itself applies no range check before assigning Port.
            builder.AddAttribute(44, "max", int.MaxValue);
            builder.AddAttribute(45, "id", "port");
            // Both formatting and parsing use the invariant culture, so the number is written and
            // read the same way whatever the user's culture setting is.
            builder.AddAttribute(46, "value", BindConverter.FormatValue(smtpSettings.Port, CultureInfo.InvariantCulture));
            builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => smtpSettings.Port = value, smtpSettings.Port, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            BuildTextField(builder, 48, "username", "Username", "text",
                smtpSettings.Username, value => smtpSettings.Username = value);
            // The "password" type only masks the characters in the browser; the bound value flows
            // through the same binder as the other text fields.
            BuildTextField(builder, 49, "password", "Password", "password",
                smtpSettings.Password, value => smtpSettings.Password = value);
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one labelled text input bound through setter, wrapped in its own region so the
    /// caller's single sequence number keeps several calls distinct from each other.
    /// </summary>
    private void BuildTextField(RenderTreeBuilder builder, int sequence, string id, string label, string type, string value, Action<string> setter)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        // id and label are interpolated into raw markup without encoding, so they reach the HTML
        // exactly as passed; every caller here passes a fixed literal.
        builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>\r\n");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "type", type);
        builder.AddAttribute(6, "class", "form-control");
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value, culture: null));
        // The binder receives the current value and calls setter with the new string when the
        // input changes. A culture of null means the current culture, which makes no difference
        // for strings.
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads app settings first, so the connection string is always available for editing even when
    /// the database cannot be reached. SMTP settings are only fetched after a successful
    /// connection.
    /// </summary>
    private async Task LoadSettingsAsync()
    {
        try
        {
            appSettings = appSettingsService.Get();
            if (genericRepository.ConnectToDatabase())
            {
                this.smtpSettings = await smtpService.GetAsync();
                // Cleared here so that a reload after fixing the connection string removes the
                // warning icon and alert set by an earlier failure.
                loadFailed = false;
            }
            else
            {
                loadFailed = true;
                // A failed connection is split into two cases. An installed database points to a
                // bad connection string and gets a toast; otherwise the install dialog opens. In
                // both cases smtpSettings keeps its previous value.
                if(genericRepository.IsDatabaseInstalled())
                {
                    toastService.ShowError($"Could not connect to the database, please check the database connection string.");
                }
                else
                {
                    // Awaited, so this method, and OnInitializedAsync when called from it, does
                    // not finish until the dialog closes. The page has already rendered with
                    // loadFailed set by then.
                    await ShowInstallDbModal();
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(LoadSettingsAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves both settings objects, then reloads them so the form shows stored values and the
    /// connection is re-tested with any new connection string.
    /// </summary>
    private async Task SaveSettingsAsync()
    {
        try
        {
            // Save the settings
            var smtpSaveSucceeded = true;
            // smtpSaveSucceeded starts as true. With no database connection, the SMTP save is
            // skipped and treated as success, so the flow still saves app settings and reloads,
            // and the reload then sets loadFailed again.
            if (genericRepository.ConnectToDatabase())
            {
                smtpSaveSucceeded = await smtpService.SaveAsync(smtpSettings);
            }

            // App settings are saved whether or not the SMTP save worked. A corrected connection
            // string is therefore stored even when the database is unreachable, which is the only
            // way to recover from a bad one.
            appSettingsService.Save(appSettings);

            // Keep the user's edits on screen when the email settings were not saved.
            if (!smtpSaveSucceeded)
            {
                toastService.ShowError("There was an error saving the email settings, please try again.");
                return;
            }

            // The reload replaces both in-memory objects with what the services now return,
            // discarding any edits that were not persisted.
            await LoadSettingsAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(SaveSettingsAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes only after explicit confirmation. A cancelled or failed dialog returns false and
    /// leaves the database untouched.
    /// </summary>
    private async Task DeleteDatabaseAsync()
    {
        try
        {
            var delete = await ShowYesNoModal(
                "Are you sure you want to delete the database? Once deleted, the data will not be recoverable!",
                "Delete App Database?");
            if (delete)
            {
                // The repository reports success as a bool, and each outcome gets its own toast;
                // exceptions fall through to the catch below.
                var clearSucceeded = await genericRepository.ClearDatabaseAsync();
                if (clearSucceeded)
                {
                    toastService.ShowSuccess("The database has been successfully deleted");
                }
                else
                {
                    toastService.ShowError("There was an error deleting the database, please try again.");
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeleteDatabaseAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    /// <summary>
    /// Shows YesNoModal and turns its outcome into a bool: true only when the dialog was not
    /// cancelled and returned true as its data.
    /// </summary>
    private async Task<bool> ShowYesNoModal(string message, string title)
    {
        try
        {
            // With no close button and background clicks ignored, only the dialog's own buttons
            // can close it, so the user has to give an explicit answer.
            var options = new ModalOptions
            {
                HideCloseButton = true,
                AnimationType = ModalAnimationType.FadeInOut,
                DisableBackgroundCancel = true
            };

            var parameters = new ModalParameters();
            // The "Message" key is matched by name to a parameter of the modal component when
            // Blazored.Modal creates it.
            parameters.Add("Message", message);

            var messageForm = Modal.Show<YesNoModal>(title, parameters, options);
            var result = await messageForm.Result;

            // A cancelled result short-circuits to false before Data is read. If Data is not a
            // bool, for example null, the cast throws and the catch returns false.
            return !result.Cancelled && (bool)result.Data;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(ShowYesNoModal));
            toastService.ShowError($"An error has occurred: {ex.Message}");
            // Returning false on error makes any failure inside the dialog count as "no", so a
            // delete never goes ahead by accident.
            return false;
        }
    }

    /// <summary>
    /// Opens the database install dialog with the same locked-down options as the yes/no dialog. It
    /// passes no parameters and waits for the dialog to close.
    /// </summary>
    private async Task ShowInstallDbModal()
    {
        try
        {
            var options = new ModalOptions
            {
                HideCloseButton = true,
                AnimationType = ModalAnimationType.FadeInOut,
                DisableBackgroundCancel = true
            };

            var parameters = new ModalParameters();

            var messageForm = Modal.Show<InstallDatabaseModal>("BreatheXS Database", parameters, options);
            // The result is awaited only to hold the caller until the dialog closes. Its value is
            // not used, so closing or cancelling leads to the same outcome.
            var result = await messageForm.Result;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(ShowInstallDbModal));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    #endregion
}
