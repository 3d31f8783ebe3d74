/*
 * Data shapes for folder and file listings and for a folder tree. FolderOrFile describes one
 * entry, and isDir and type tell folders from files. FolderTree nests through items, with each
 * node carrying a value and a label.
 */
using System.Collections.Generic;

namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 文件夹或文件
    /// </summary>
    public class FolderOrFile
    {
        public string id { get; set; }

        public string name { get; set; }

        public bool isDir { get; set; }

        /// <summary>
        /// dir 或扩展名
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 加密的文件ID
        /// </summary>
        public string fileName { get; set; }

        public string suffix { get; set; }

        public bool isImg { get; set; }

        public string parentId { get; set; }

        /// <summary>
        /// 获取文件的参数 file=
        /// </summary>
        public string url { get; set; }

        public long size { get; set; }

        public string putTime { get; set; }
    }

    /// <summary>
    /// 文件夹树
    /// </summary>
    public class FolderTree
    {
        public string value { get; set; }

        public string label { get; set; }

        /// <summary>
        /// Nothing here initializes items, so it starts as null.
        /// </summary>
        public List<FolderTree> items { get; set; }
    }
}
