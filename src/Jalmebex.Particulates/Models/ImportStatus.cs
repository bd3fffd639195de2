using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     Import status
/// </summary>
/// <param name="Status">status</param>
/// <param name="Filename">filename</param>
public record ImportStatus(Status Status, string Filename) : IImportStatus;
