// Stand-in for Blazored.Modal's CascadingBlazoredModal: renders ChildContent, plus the layer that shows the open modals.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazored.Modal;

public class CascadingBlazoredModal : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);
        builder.OpenComponent<BlazoredModalHost>(1);
        builder.CloseComponent();
    }
}
