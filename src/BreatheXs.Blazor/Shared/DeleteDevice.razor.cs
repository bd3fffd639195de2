/*
 * Asks the user to confirm deleting the device whose serial number is passed in as a parameter. On
 * Yes it looks the device up by serial number to get its id and deletes it through the device
 * service. On success it closes the modal with Ok(true); otherwise it shows an error toast and
 * stays open.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Core.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BreatheXs.Blazor.Shared;

public class DeleteDevice : ComponentBase
{
    [CascadingParameter]
    BlazoredModalInstance BlazoredModal { get; set; } = default!;

    [Parameter]
    public string SerNo { get; set; } = default!;

    [Inject]
    private IToastService toastService { get; set; } = default!;

    [Inject]
    private IDeviceService deviceService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenElement(1, "p");
        builder.AddContent(2, "Are you sure you want to delete ");
        builder.AddContent(3, SerNo);
        builder.AddContent(4, "?");
        builder.CloseElement();
        builder.AddMarkupContent(5, "\r\n\r\n    ");

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
        builder.AddAttribute(8, "class", "btn btn-primary");
        builder.AddContent(9, "Yes");
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(13, "class", "btn btn-secondary");
        builder.AddContent(14, "Cancel");
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task DeleteAsync()
    {
        // An empty serial number shows an error and leaves the modal open without calling the
        // service.
        if (string.IsNullOrEmpty(SerNo))
        {
            toastService.ShowError("Please enter a valid serial number.");
        }
        else
        {
            // Deletion works by id, so the device is first fetched by serial number and its Id
            // passed on.
            var success = await deviceService.DeleteAsync((await deviceService.GetAsync(SerNo)).Id);

            if (success)
            {
                toastService.ShowSuccess($"The device, {SerNo} has been successfully deleted.");
                await BlazoredModal.CloseAsync(ModalResult.Ok(true));
            }
            else
            {
                toastService.ShowError("An error occurred whilst trying to delete the device, please try again.");
            }
        }
    }

    private void Cancel()
    {
        // Cancelling leaves the device untouched.
        BlazoredModal.CancelAsync();
    }
}
