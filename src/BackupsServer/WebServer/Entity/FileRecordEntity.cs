using FreeSql;

namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 上传记录
    /// </summary>
    public class FileRecordEntity : BaseEntity<FileRecordEntity, string>
    {
        /// <summary>
        /// 上传的电脑
        /// </summary>
        public string Computer { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// 文件大小,字节
        /// </summary>
        public string FileSize { get; set; }

        /// <summary>
        /// 保存路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
