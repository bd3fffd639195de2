/*
 * Imports telemetry files that are dropped on or picked in the import control. A file is processed
 * only when its name contains ".axs" and its size is within the limit; it is read fully into a
 * string and passed to the device service, and the outcome is shown as a toast. The status and
 * isImporting fields drive the text shown to the user, and fileCount supplies the "n of total"
 * progress. After the loop finishes, Status.Success is published on the message hub. If an
 * exception ends the loop early, it is logged, the state is reset, an error toast is shown and
 * nothing is published.
 */
using Blazored.Toast.Services;
using BlazorInputFile;
using BreatheXs.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Blazor.Shared
{
    public partial class ImportFiles : ComponentBase
    {
        private const string DefaultFileStatus = "Drop files here, or click to import...";
        /// <summary>
        /// 20971520 bytes is 20 × 1024 × 1024, i.e. 20 MiB.
        /// </summary>
        private const int MaxFileSize = 20971520;
        private string status = DefaultFileStatus;
        private bool isImporting = false;
        private int fileCount;
        [Inject] private ILogger<ImportFiles> logger { get; set; } = default!;
        [Inject] private IDeviceService deviceService { get; set; } = default!;
        [Inject] private IMessageHub messageHub { get; set; } = default!;
        [Inject] private IToastService toastService { get; set; } = default!;

        private async Task ProcessFiles(IFileListEntry[] files)
        {
            try
            {
                // Reset on every call so the progress text starts at 1 for each new batch.
                fileCount = 1;

                foreach (var file in files)
                {
                    if (file is null)
                    {
                        toastService.ShowWarning($"Could not import {file.Name}, there was an error with the file.");
                    }

                    // This is a substring match, not an extension check, so a name such as
                    // "log.axs.txt" is also accepted.
                    if (file.Name.Contains(".axs"))
                    {
                        if (file.Size > MaxFileSize)
                        {
                            // An oversized file only changes the status text; no toast is shown,
                            // and the loop moves on to the next file.
                            status = $"The imported file size is too big. Max file size is: {MaxFileSize} bytes.";
                        }
                        else
                        {
                            isImporting = true;
                            // For example, the second of three files shows "Importing 2 of 3 ".
                            status = $"Importing {fileCount} of {files.Count()} ";
                            // Re-renders before the read and import are awaited, so the progress
                            // text is visible while they run.
                            await InvokeAsync(StateHasChanged); // trigger UI update to reflect importing state
                            var data = await CreateFileAsync(file.Data);
                            var response = await deviceService.ImportTelemetryFileAsync(file.Name, data);
                            DisplayToast(response, file.Name);
                            status = DefaultFileStatus;
                        }
                    }
                    else
                    {
                        toastService.ShowWarning($"{file.Name} is not supported by the app.");
                    }

                    // Runs for every file, whichever branch was taken. Skipped files therefore
                    // still advance the counter, which keeps it in step with files.Count().
                    isImporting = false;
                    fileCount++;
                }
                // Published whenever the loop completes, even if individual files were skipped,
                // were duplicates or failed to import.
                messageHub.Publish(Status.Success);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, null);
                isImporting = false;
                status = DefaultFileStatus;
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        private void DisplayToast(IImportStatus importStatus, string filename)
        {
            switch (importStatus.Status)
            {
                case Status.Success:
                    toastService.ShowSuccess($"{filename} imported");
                    break;
                case Status.Duplicate:
                    toastService.ShowWarning($"{filename} has already been imported");
                    break;
                case Status.Error:
                    toastService.ShowError($"There was an error importing the file {filename}");
                    break;
                // Any other status value produces no toast.
                default:
                    break;
            }
        }

        private async Task<string> CreateFileAsync(Stream data)
        {
            try
            {
                // Stream is short lived, convert to a concrete type that can be returned and passed to the Import method
                using var reader = new StreamReader(data);
                // The stream is read entirely as text, so the whole file is held in memory as one
                // string.
                return await reader.ReadToEndAsync();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, null);
                // On a read failure the caller still passes this empty string on to
                // ImportTelemetryFileAsync.
                return string.Empty;
            }
        }
    }
}
