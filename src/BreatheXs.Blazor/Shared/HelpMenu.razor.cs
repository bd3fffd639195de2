using Microsoft.AspNetCore.Components;

namespace BreatheXs.Blazor.Shared
{
    public partial class HelpMenu : ComponentBase
    {
    }
}
