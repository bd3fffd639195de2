// Stand-in for the BlazorInputFile package (InputFile, IFileListEntry). It hands on to the framework's
// Microsoft.AspNetCore.Components.Forms.InputFile, which does the browser side and the streaming.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorInputFile;

/// <summary>One file the user picked.</summary>
public interface IFileListEntry
{
    string Name { get; }
    /// <summary>Size in bytes.</summary>
    long Size { get; }
    /// <summary>The file's content, streamed from the browser; the same stream on every access. Read it asynchronously.</summary>
    Stream Data { get; }
}

/// <summary>An &lt;input type="file"&gt;; extra attributes (e.g. <c>multiple</c>, <c>accept</c>) go onto the input.</summary>
public class InputFile : ComponentBase
{
    // Largest file whose Data may be read.
    private const long MaxAllowedSize = 512L * 1024 * 1024;

    /// <summary>Raised with the picked files each time the selection changes.</summary>
    [Parameter] public EventCallback<IFileListEntry[]> OnChange { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object>? UnmatchedParameters { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(0);
        builder.AddComponentParameter(1, nameof(Microsoft.AspNetCore.Components.Forms.InputFile.AdditionalAttributes), UnmatchedParameters);
        builder.AddComponentParameter(2, nameof(Microsoft.AspNetCore.Components.Forms.InputFile.OnChange),
            EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleChangeAsync));
        builder.CloseComponent();
    }

    private Task HandleChangeAsync(InputFileChangeEventArgs e)
    {
        IFileListEntry[] files = e.GetMultipleFiles(Math.Max(1, e.FileCount))
            .Select(f => (IFileListEntry)new FileListEntry(f))
            .ToArray();
        return OnChange.InvokeAsync(files);
    }

    private sealed class FileListEntry(IBrowserFile file) : IFileListEntry
    {
        private Stream? data;

        public string Name => file.Name;
        public long Size => file.Size;
        public Stream Data => data ??= file.OpenReadStream(MaxAllowedSize);
    }
}
