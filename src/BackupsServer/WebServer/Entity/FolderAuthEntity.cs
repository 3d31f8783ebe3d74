using FreeSql;

namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 文件夹权限
    /// </summary>
    public class FolderAuthEntity : BaseEntity<FolderAuthEntity, string>
    {
        /// <summary>
        /// 账号ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 文件夹ID
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public FolderAuth FolderAuth { get; set; }
    }

    /// <summary>
    /// 文件夹权限
    /// </summary>
    public enum FolderAuth
    {
        无权限 = 0,
        有权限 = 1
    }
}
