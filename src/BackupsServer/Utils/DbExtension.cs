/*
 * Holds the shared data object and the login state. Init opens the data file and makes sure an
 * admin account exists. Init must run before any entity query, because BaseEntity uses the object
 * it registers. Tokens and the admin retry fields live only in memory and reset on each start.
 */
using BackupsServer.WebServer.Entity;
using FreeSql;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace BackupsServer.Utils
{
    /// <summary>
    /// 数据和登录状态
    /// </summary>
    public static class DbExtension
    {
        public static IFreeSql freeSql;

        /// <summary>
        /// 已登录的令牌
        /// </summary>
        public static Dictionary<string, UserEntity> Tokens = new Dictionary<string, UserEntity>();

        /// <summary>
        /// admin剩余的登录重试次数
        /// </summary>
        public static int amdinLoginCount = 5;

        /// <summary>
        /// admin是否已锁定,重启服务解锁
        /// </summary>
        public static bool amdinLogin_lock = false;

        /// <summary>
        /// 打开数据文件,没有admin时添加admin
        /// </summary>
        /// <param name="dataFile">数据文件</param>
        /// <param name="adminPassword">admin的初始密码</param>
        public static void Init(string dataFile, string adminPassword)
        {
            freeSql = new FreeSqlBuilder().UseConnectionString(DataType.Sqlite, "Data Source=" + dataFile).Build();
            BaseEntity.Initialization(freeSql, null);
            // The admin account is added only when no user named admin exists, so an existing
            // admin keeps its password even if AdminPassword changes.
            if (UserEntity.Where(r => r.UserName == "admin").First() == null)
            {
                StringBuilder md5 = new StringBuilder();
                // The password is stored as the 32-character lowercase hex MD5 of its UTF-8 bytes,
                // the same form the example client sends.
                foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(adminPassword)))
                {
                    md5.Append(b.ToString("x2"));
                }
                // The Id is 40 random letters or digits from GetRandom.
                new UserEntity { Id = GetRandom.getRandomString(40), UserName = "admin", Name = "超级管理员", PassWord = md5.ToString(), Role = 0 }.Save();
            }
        }
    }
}
