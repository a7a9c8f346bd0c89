/*
 * Describes an available application update alongside the installed version. It holds titles,
 * versions, release-note and download links with their signatures, a local download path, size,
 * publication date, operating system, MIME type and a critical flag. Nullable annotations are
 * enabled, so every string member may be null.
 */
using Garlelio.Shared.Model.Base;
using System;

#nullable enable

namespace Garlelio.Shared.Model
{
    public class AppUpdateInfo : BaseModel
    {
        public string? AppName { get; set; }
        public string? AppVersionInstalled { get; set; }
        public string? Title { get; set; }
        public string? Version { get; set; }
        public string? ShortVersion { get; set; }
        public string? ReleaseNotesLink { get; set; }
        public string? ReleaseNotesSignature { get; set; }
        public string? Description { get; set; }
        public string? DownloadLink { get; set; }
        public string? DownloadLocalPath { get; set; }
        public string? DownloadSignature { get; set; }
        /// <summary>
        /// This is a value type, so an update with no date keeps DateTime.MinValue.
        /// </summary>
        public DateTime PublicationDate { get; set; }
        public bool IsCriticalUpdate { get; set; }
        public long UpdateSize { get; set; }
        public string? OperatingSystemString { get; set; }
        public string? MIMEType { get; set; }
        public string? ReleaseNotesHtml { get; set; }
    }
}
