/*
 * Pairs an update check status with the manifest found, if any.
 */
using Brimetor.Calendrier.Updates;

namespace Brimetor.Calendrier.ExcelAddIn;

internal sealed record UpdateCheck(UpdateCheckStatus Status, UpdateManifest? Manifest = null);
