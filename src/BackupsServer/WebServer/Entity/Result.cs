/*
 * Response and token data shapes. Result carries a code, a message and a payload, and handlers
 * write it back, as in upload's 200 and 315. Result_Token adds whether a token passed validation,
 * and User_Token holds the login user carried in a token.
 */
namespace BackupsServer.WebServer.Entity
{
    /// <summary>
    /// 接口返回
    /// </summary>
    public class Result
    {
        public int resultCode { get; set; }

        public string message { get; set; }

        public object data { get; set; }

        public Result()
        {
        }

        public Result(int resultCode, string message, object data)
        {
            this.resultCode = resultCode;
            this.message = message;
            this.data = data;
        }
    }

    /// <summary>
    /// Token校验结果
    /// </summary>
    public class Result_Token : Result
    {
        public bool isValidate { get; set; }
    }

    /// <summary>
    /// Token里的登录用户
    /// </summary>
    public class User_Token
    {
        public string UserId { get; set; }

        public string loginUserName { get; set; }

        public string Name { get; set; }

        public int Role { get; set; }

        public string token { get; set; }

        /// <summary>
        /// The constructor does not set token, so it stays null until assigned.
        /// </summary>
        public User_Token(string UserId, string loginUserName, string Name, int Role)
        {
            this.UserId = UserId;
            this.loginUserName = loginUserName;
            this.Name = Name;
            this.Role = Role;
        }
    }
}
