/*
 * Checks the shape of an e-mail address with one fixed pattern, and maps file extensions to MIME
 * types from a fixed table.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PAClientShared
{
    public static class UsefulFunctions
    {
        static readonly Regex s_email = new Regex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)*\.[A-Za-z]{2,}$");

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && s_email.IsMatch(email);
        }

        /// <summary>
        /// Keys are lower case with a leading dot, which is the form GetMimeType looks up.
        /// </summary>
        static readonly Dictionary<string, string> s_mimeTypes = new Dictionary<string, string>
        {
            { ".pdf", "application/pdf" }, { ".txt", "text/plain" }, { ".csv", "text/csv" }, { ".html", "text/html" }, { ".htm", "text/html" },
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" }, { ".bmp", "image/bmp" },
            { ".tif", "image/tiff" }, { ".tiff", "image/tiff" }, { ".mp3", "audio/mpeg" }, { ".mp4", "video/mp4" }, { ".mov", "video/quicktime" },
            { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" }, { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" }, { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".zip", "application/zip" }, { ".json", "application/json" },
        };

        /// <summary>
        /// The MIME type for a file name or extension (".pdf"); application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string fileNameOrExtension)
        {
            // Path.GetExtension keeps the dot, and lower-casing lets "Report.PDF" find ".pdf". A
            // bare "pdf" has no extension and gets the fallback.
            string ext = Path.GetExtension(fileNameOrExtension ?? string.Empty).ToLowerInvariant();
            return s_mimeTypes.TryGetValue(ext, out var mime) ? mime : "application/octet-stream";
        }
    }
}
