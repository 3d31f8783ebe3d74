/*
 * Checks sign-in and session handling against the shared server: the window's startup state, login
 * outcomes, the admin lockout countdown, token refresh and logout, rejection of badly signed or
 * expired tokens, and password change. Some tests reach into server state through DbExtension,
 * either adding entries to its Tokens map or resetting the admin lock fields. These are static, so
 * any change left behind affects every later test in the collection.
 */
using BackupsServer.Utils;
using BackupsServer.WebServer.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BackupsServer.Tests
{
    [Collection("Server")]
    public class SessionTests
    {
        /// <summary>
        /// xUnit injects the one collection-wide fixture, which gives access to the shown MainForm.
        /// </summary>
        private readonly ServerFixture fixture;

        public SessionTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Start_WindowShowsPrefixAndFolder_AndServerAnswers()
        {
            // Joins the Text of every top-level control, so the prefix and folder path can be
            // found anywhere on the window.
            string text = string.Join("\n", fixture.Form.Controls.Cast<Control>().Select(r => r.Text));
            Assert.Equal(Path.GetFullPath("TestBackups"), MainForm.CFfilePath);
            Assert.True(Directory.Exists(MainForm.CFfilePath));
            Assert.Contains(Api.Url, text);
            Assert.Contains(MainForm.CFfilePath, text);
            // A request without a token is expected to get 419.
            Assert.Equal(419, (int)Api.Call("profile", null)["resultCode"]);
        }

        [Fact]
        public void UnknownMethod_Gives404()
        {
            var result = Api.Call("nothing", Api.AdminToken());
            Assert.Equal(404, (int)result["resultCode"]);
            Assert.Equal("接口不存在", (string)result["message"]);
        }

        [Fact]
        public void Login_GivesTokenForProfile()
        {
            var result = Api.Call("login", null, "userName", "admin", "passwordMd5", Api.Md5("admin123"));
            Assert.Equal(200, (int)result["resultCode"]);
            var profile = Api.Call("profile", (string)result["data"]);
            Assert.Equal("admin", (string)profile["data"]["loginUserName"]);
        }

        [Fact]
        public void Login_RefusesUnknownDisabledAndWrongPassword()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            string id = Api.AddUser(admin, name, 2);
            Assert.Equal("密码错误", (string)Api.Call("login", null, "userName", name, "passwordMd5", Api.Md5("bad"))["message"]);
            Api.Call("UsersForbid", admin, "Id", id);
            var disabled = Api.Call("login", null, "userName", name, "passwordMd5", Api.Md5("pw"));
            Assert.Equal(315, (int)disabled["resultCode"]);
            Assert.Equal("用户已禁用", (string)disabled["message"]);
            var unknown = Api.Call("login", null, "userName", Api.NewName(), "passwordMd5", Api.Md5("pw"));
            Assert.Equal(315, (int)unknown["resultCode"]);
            Assert.Equal("用户名不存在", (string)unknown["message"]);
        }

        [Fact]
        public void Login_AdminTriesCountDown_LockAtFifthMiss()
        {
            try
            {
                // One miss reports 4 tries left, and a correct login resets the count, so the loop
                // then expects 4, 3, 2, 1, 0. After that, even the right password is refused with
                // 315.
                Assert.Equal("密码错误,剩余重试次数：4", (string)Api.Call("login", null, "userName", "admin", "passwordMd5", "bad")["message"]);
                Assert.NotNull(Api.AdminToken());
                for (int i = 4; i >= 0; i--)
                {
                    Assert.Equal("密码错误,剩余重试次数：" + i, (string)Api.Call("login", null, "userName", "admin", "passwordMd5", "bad")["message"]);
                }
                var locked = Api.Call("login", null, "userName", "admin", "passwordMd5", Api.Md5("admin123"));
                Assert.Equal(315, (int)locked["resultCode"]);
                Assert.Equal("admin已被锁定,请重新启动服务", (string)locked["message"]);
            }
            finally
            {
                // Resetting the static lock and restoring the count to 5 in finally keeps admin
                // login working for the other tests, even when an assert above fails.
                DbExtension.amdinLogin_lock = false;
                DbExtension.amdinLoginCount = 5;
            }
        }

        [Fact]
        public void Session_ProfileUserTokenRefreshAndLogout()
        {
            string token = Api.AdminToken();
            Assert.True((bool)Api.Call("UserToken", token)["data"]);
            string newToken = (string)Api.Call("refreshtoken", token)["data"];
            // After a refresh, the old token gets 420 while the new one works; logging out then
            // gives the new token 420 as well.
            Assert.Equal(420, (int)Api.Call("profile", token)["resultCode"]);
            Assert.Equal("admin", (string)Api.Call("profile", newToken)["data"]["loginUserName"]);
            Api.Call("logout", newToken);
            Assert.Equal(420, (int)Api.Call("profile", newToken)["resultCode"]);
        }

        [Fact]
        public void Token_ForgedExpiredOrNonAdmin()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            Api.AddUser(admin, name, 2);
            string user = Api.Login(name, "pw");
            Assert.False((bool)Api.Call("UserToken", user)["data"]);
            // Every admin-only method refuses a role-2 user with the same message.
            foreach (string method in new[] { "users", "UsersId", "UsersSave", "UsersDelete", "UsersForbid", "UserSolve", "folderauths", "FolderAuthUpdata" })
            {
                Assert.Equal("非管理员", (string)Api.Call(method, user)["message"]);
            }

            // Tokens maps a token string to its user; the test copies the admin's entry to pair
            // with tokens it makes itself.
            UserEntity entity = DbExtension.Tokens[admin];
            // Round-tripping User_Token through JSON turns it into the dictionary payload that
            // CreateJwtToken takes.
            var payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new User_Token(entity.Id, entity.UserName, entity.Name, entity.Role)));
            string forged = Token.CreateJwtToken(payload, "another-secret", null);
            string expired = Token.CreateJwtToken(payload, Token.Token_SECRET, DateTime.Now.AddMinutes(-5));
            // Registering the made-up tokens in Tokens leaves only the token itself to tell them
            // apart: another signing key or an unparsable string gives 419, the right key with a
            // past expiry gives 420.
            DbExtension.Tokens[forged] = entity;
            DbExtension.Tokens[expired] = entity;
            DbExtension.Tokens["not-a-token"] = entity;
            Assert.Equal(419, (int)Api.Call("profile", forged)["resultCode"]);
            Assert.Equal(419, (int)Api.Call("profile", "not-a-token")["resultCode"]);
            Assert.Equal(420, (int)Api.Call("profile", expired)["resultCode"]);
            // A correctly signed token that was never put in Tokens also gets 420, so a valid
            // signature is not enough on its own.
            Assert.Equal(420, (int)Api.Call("profile", Token.CreateJwtToken(payload, Token.Token_SECRET, null))["resultCode"]);
        }

        [Fact]
        public void UserPassword_WrongOriginalRefused_ElseSavedAndTokenForgotten()
        {
            string name = Api.NewName();
            Api.AddUser(Api.AdminToken(), name, 2);
            string token = Api.Login(name, "pw");
            // A wrong original password gives 315; the right one gives 200, after which the old
            // token gets 420 and the new password logs in.
            Assert.Equal(315, (int)Api.Call("UserPassword", token, "originalPassword", Api.Md5("bad"), "newPassword", Api.Md5("new"))["resultCode"]);
            Assert.Equal(200, (int)Api.Call("UserPassword", token, "originalPassword", Api.Md5("pw"), "newPassword", Api.Md5("new"))["resultCode"]);
            Assert.Equal(420, (int)Api.Call("profile", token)["resultCode"]);
            Assert.NotNull(Api.Login(name, "new"));
        }
    }
}
