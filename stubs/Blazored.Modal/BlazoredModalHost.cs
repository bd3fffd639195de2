// Stand-in for Blazored.Modal internals: the stack of open modals. It re-renders on its own,
// so the app content beside it in CascadingBlazoredModal is not re-rendered when a modal opens or closes.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazored.Modal;

internal sealed class BlazoredModalHost : ComponentBase, IDisposable
{
    private const string FadeCss =
        "@keyframes blazored-modal-fade-in { from { opacity: 0; } to { opacity: 1; } } " +
        ".blazored-modal-fade { animation: blazored-modal-fade-in .3s ease-in; }";

    [Inject] private IModalService ModalService { get; set; } = default!;

    private ModalService Service => (ModalService)ModalService;

    protected override void OnInitialized() => Service.Changed += OnChanged;

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var open = Service.Open;
        if (open.Count == 0)
            return;
        builder.OpenElement(0, "style");
        builder.AddContent(1, FadeCss);
        builder.CloseElement();
        for (var i = 0; i < open.Count; i++)
        {
            builder.OpenComponent<BlazoredModalInstance>(2);
            builder.SetKey(open[i].Id);
            builder.AddComponentParameter(3, nameof(BlazoredModalInstance.Reference), open[i]);
            builder.AddComponentParameter(4, nameof(BlazoredModalInstance.Index), i);
            builder.CloseComponent();
        }
    }

    public void Dispose() => Service.Changed -= OnChanged;
}
