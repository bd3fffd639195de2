/*
 * Status and filename of one import, both fixed once initialized.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IImportStatus
{
    Status Status { get; init; }
    string Filename { get; init; }
}
