/*
 * Combines a user's fields with that user's permission on the folder given by FolderId.
 */
namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 用户在文件夹上的权限
    /// </summary>
    public class FolderAuthVo
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string Name { get; set; }

        public int Role { get; set; }

        public bool IsDisable { get; set; }

        public FolderAuth FolderAuth { get; set; }

        public string FolderId { get; set; }
    }
}
