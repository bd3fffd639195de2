/*
 * Shows a message with Yes and No buttons inside a modal and closes that modal with a boolean
 * result. Both buttons close with an Ok result, true for Yes and false for No, so the caller reads
 * the answer from the result data rather than from a cancellation.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BreatheXs.Blazor.Shared;

public class YesNoModal : ComponentBase
{
    #region Private Properties
    /// <summary>
    /// Supplied by the modal host as a cascading value. It must be present, because both button
    /// handlers call CloseAsync on it.
    /// </summary>
    [CascadingParameter]
    private BlazoredModalInstance BlazoredModal { get; set; }
    #endregion

    #region Public Properties
    [Parameter]
    public string Message { get; set; }
    #endregion

    #region ComponentBase Methods
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "p");
        // Added as text content, so any markup in Message is shown escaped rather than rendered.
        builder.AddContent(2, Message);
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n    ");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, YesAsync));
        builder.AddAttribute(6, "class", "btn btn-danger");
        builder.AddContent(7, "Yes");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NoAsync));
        builder.AddAttribute(11, "class", "btn btn-primary span-right");
        builder.AddContent(12, "No");
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion

    #region Private Methods
    private async Task NoAsync()
    {
        await BlazoredModal.CloseAsync(ModalResult.Ok(false));
    }

    private async Task YesAsync()
    {
        await BlazoredModal.CloseAsync(ModalResult.Ok(true));
    }
    #endregion
}
