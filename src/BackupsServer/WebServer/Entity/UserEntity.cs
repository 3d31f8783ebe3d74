using FreeSql;

namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserEntity : BaseEntity<UserEntity, string>
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 密码的MD5
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 角色,小于等于1为管理员
        /// </summary>
        public int Role { get; set; }

        /// <summary>
        /// 是否禁用
        /// </summary>
        public bool IsDisable { get; set; }
    }
}
