/*
 * Holds one upload entry as plain settable properties: the file's path, name and save path, its
 * size and progress as text, a hash string, a numeric start position, and three flags for button
 * states.
 */
namespace MyServer.FileServer
{
    /// <summary>
    /// 客户端实体类
    /// </summary>
    public class UploadItem
    {
        public int flag { get; set; }

        public string filePath { get; set; }

        public string fileName { get; set; }

        public string fileSavePath { get; set; }

        public string fileSize { get; set; }

        public string UploadProgress { get; set; }

        public string md5Str { get; set; }

        /// <summary>
        /// Unlike the text fields, this is a long, so it can hold positions beyond the int range.
        /// </summary>
        public long startPoint { get; set; }

        /// <summary>
        /// 开始上传按钮
        /// </summary>
        public bool UploadBtn { get; set; }

        /// <summary>
        /// 继续上传按钮
        /// </summary>
        public bool ContinueBtn { get; set; }

        /// <summary>
        /// 暂停上传按钮
        /// </summary>
        public bool SuspendBtn { get; set; }
    }
}
