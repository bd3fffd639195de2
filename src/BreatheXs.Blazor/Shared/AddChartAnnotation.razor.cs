/*
 * Shows a modal form that collects a date, annotation text and X and Y pixel offsets, keeping each
 * in a private field through two-way bindings. The values are then handed to the chart service to
 * build an annotation. Pressing Add checks that text is present and, if so, closes the enclosing
 * Blazored modal with an Ok result carrying the created annotation, so whoever opened the modal
 * reads it from the modal result. Pressing Cancel cancels the modal instead. The modal instance is
 * cascaded in by the Blazored modal host, so the component only works when shown inside one.
 */
using System.Globalization;
using System.Linq.Expressions;
using BreatheXs.Core.Services;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Core.Interfaces;
using BreatheXs.Infrastructure.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Plotly.Blazor.LayoutLib;
using Telerik.Blazor.Components;

namespace BreatheXs.Blazor.Shared;

public class AddChartAnnotation : ComponentBase
{
    /// <summary>
    /// Cascaded by the Blazored modal that hosts this component; it is used to close or cancel the
    /// dialog and to return the annotation to the opener.
    /// </summary>
    [CascadingParameter]
    BlazoredModalInstance BlazoredModal { get; set; } = default!;
        
    [Inject]
    private IToastService toastService { get; set; } = default!;

    [Inject]
    private IChartService chartService { get; set; } = default!;

    /// <summary>
    /// Form state bound to the inputs below. The date defaults to the moment the component is
    /// created, and the offsets start at 0 and -40 pixels until the user changes them.
    /// </summary>
    private DateTime date = DateTime.Now;
    private string text = string.Empty;
    private int xOffset = 0;
    private int yOffset = -40;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Telerik components need a TelerikRootComponent ancestor, so the whole form is rendered
        // as its child content.
        builder.OpenComponent<TelerikRootComponent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddMarkupContent(3, "<p>Please enter the details for the chart annotation.</p>\r\n        ");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "form-group");
            content.AddMarkupContent(6, "<label for=\"startDate\">Date</label>\r\n            ");
            content.OpenComponent<TelerikDateTimePicker<DateTime>>(7);
            content.AddAttribute(8, "Id", "startDate");
            content.AddAttribute(9, "Class", "form-control");
            content.AddAttribute(10, "Value", date);
            // ValueChanged writes the picked date back into the field and ValueExpression names
            // that field; together they form the two-way binding the picker expects.
            content.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => date = value));
            content.AddAttribute(12, "ValueExpression", (Expression<Func<DateTime>>)(() => date));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(13, "\r\n        ");

            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "form-group");
            content.AddMarkupContent(16, "<label for=\"AnnotationText\">Text</label>\r\n            ");
            content.OpenElement(17, "input");
            content.AddAttribute(18, "id", "AnnotationText");
            content.AddAttribute(19, "type", "text");
            content.AddAttribute(20, "class", "form-control");
            content.AddAttribute(21, "value", BindConverter.FormatValue(text));
            // The text binds on change, so the field updates when the input is committed rather
            // than on every keystroke. SetUpdatesAttributeName tells the renderer that this
            // handler updates the value attribute, which keeps the DOM value in step.
            content.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, value => text = value, text));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(23, "\r\n        ");

            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "form-group");
            content.AddMarkupContent(26, "<label for=\"XOffset\">X Offset (Pixels)</label>\r\n            ");
            content.OpenElement(27, "input");
            content.AddAttribute(28, "id", "XOffset");
            content.AddAttribute(29, "type", "number");
            // The number range is left at the full int range, so the browser imposes no narrower
            // limit on the offset.
            content.AddAttribute(30, "min", int.MinValue);
            content.AddAttribute(31, "max", int.MaxValue);
            content.AddAttribute(32, "class", "form-control");
            content.AddAttribute(33, "value", BindConverter.FormatValue(xOffset, CultureInfo.InvariantCulture));
            // Unlike the text field, the offsets bind on input, so each keystroke updates the
            // field. The invariant culture is used both to format and to parse the number.
            content.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, value => xOffset = value, xOffset, CultureInfo.InvariantCulture));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(35, "\r\n        ");

            content.OpenElement(36, "div");
            content.AddAttribute(37, "class", "form-group");
            content.AddMarkupContent(38, "<label for=\"YOffset\">Y Offset (Pixels)</label>\r\n            ");
            content.OpenElement(39, "input");
            content.AddAttribute(40, "id", "YOffset");
            content.AddAttribute(41, "type", "number");
            content.AddAttribute(42, "min", int.MinValue);
            content.AddAttribute(43, "max", int.MaxValue);
            content.AddAttribute(44, "class", "form-control");
            content.AddAttribute(45, "value", BindConverter.FormatValue(yOffset, CultureInfo.InvariantCulture));
            content.AddAttribute(46, "oninput", EventCallback.Factory.CreateBinder(this, value => yOffset = value, yOffset, CultureInfo.InvariantCulture));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(47, "\r\n        ");

            content.OpenElement(48, "button");
            content.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
            content.AddAttribute(50, "class", "btn btn-primary");
            content.AddContent(51, "Add");
            content.CloseElement();
            content.AddMarkupContent(52, "\r\n        ");

            content.OpenElement(53, "button");
            content.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            content.AddAttribute(55, "class", "btn btn-secondary");
            content.AddContent(56, "Cancel");
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private async Task AddAsync()
    {
        // Only null or empty text is rejected, so whitespace-only text passes. On rejection a
        // toast is shown and the modal stays open so the user can correct the entry.
        if (string.IsNullOrEmpty(text))
        {
            toastService.ShowError("Please enter text.");
            return;
        }

        // The annotation is built from the current field values and returned as the Ok payload.
        // For example, the current date, text "Peak", X 0 and Y -40 become one
        // CreateChartAnnotation call whose result the opener receives.
        await BlazoredModal.CloseAsync(ModalResult.Ok(chartService.CreateChartAnnotation(date, text, xOffset, yOffset)));
    }

    private void Cancel()
    {
        // Cancelling reports a cancelled result to the opener, so no annotation is created.
        BlazoredModal.CancelAsync();
    }
}
