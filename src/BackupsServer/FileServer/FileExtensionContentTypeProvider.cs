using System;
using System.Collections.Generic;

namespace FileServer
{
    /// <summary>
    /// 扩展名对应的MIME类型
    /// </summary>
    public static class FileExtensionContentTypeProvider
    {
        /// <summary>
        /// 扩展名(带点,不区分大小写)到MIME类型
        /// </summary>
        public static Dictionary<string, string> Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" },
            { ".log", "text/plain" },
            { ".csv", "text/csv" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".xml", "text/xml" },
            { ".json", "application/json" },
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".ico", "image/x-icon" },
            { ".svg", "image/svg+xml" },
            { ".tif", "image/tiff" },
            { ".tiff", "image/tiff" },
            { ".webp", "image/webp" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".flac", "audio/flac" },
            { ".aac", "audio/aac" },
            { ".m4a", "audio/mp4" },
            { ".ogg", "audio/ogg" },
            { ".wma", "audio/x-ms-wma" },
            { ".mp4", "video/mp4" },
            { ".avi", "video/x-msvideo" },
            { ".flv", "video/x-flv" },
            { ".wmv", "video/x-ms-wmv" },
            { ".mov", "video/quicktime" },
            { ".mkv", "video/x-matroska" },
            { ".3gp", "video/3gpp" },
            { ".mpg", "video/mpeg" },
            { ".zip", "application/zip" },
            { ".rar", "application/x-rar-compressed" },
            { ".7z", "application/x-7z-compressed" },
            { ".gz", "application/gzip" },
            { ".tar", "application/x-tar" },
            { "", "application/octet-stream" },
        };
    }
}
