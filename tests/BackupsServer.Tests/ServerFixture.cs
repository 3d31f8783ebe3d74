/*
 * Starts the server the way the program does, by showing MainForm once for the whole "Server"
 * collection, and wraps its HTTP API in static helpers. ServerFixture deletes the TestBackups
 * folder and TestBackups.json before showing the form and again after closing it. Api posts
 * urlencoded forms to the prefix read from App.config, sends the session in a "token" header and
 * parses each reply as JSON. Tests chain Login, AddUser, Folder and Item to reach a listing entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace BackupsServer.Tests
{
    /// <summary>
    /// 像程序一样打开主窗口启动服务,备份文件夹和数据文件用完即删(设置见测试的 App.config)
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public MainForm Form = new MainForm();

        public ServerFixture()
        {
            // Clean runs before Show, so the form starts without backups or a data file left over
            // from an earlier run.
            Clean();
            Form.Show();
        }

        public void Dispose()
        {
            Form.Close();
            Clean();
        }

        private static void Clean()
        {
            if (Directory.Exists("TestBackups"))
            {
                Directory.Delete("TestBackups", true);
            }
            // Both paths are relative to the test run's working directory; File.Delete does
            // nothing when the file is absent, so only the folder needs an existence check.
            File.Delete("TestBackups.json");
        }
    }

    /// <summary>
    /// xUnit creates the fixture once for all classes tagged "Server" and disposes it after the
    /// last of them finishes.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// 调用服务的接口
    /// </summary>
    public static class Api
    {
        public static readonly string Url = ConfigurationManager.AppSettings["Prefix"];
        /// <summary>
        /// One HttpClient serves every call, including FolderTests.Fetch, which uses it directly.
        /// </summary>
        public static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// 以 urlencoded 表单提交,nameValues 为名称和值交替
        /// </summary>
        public static HttpResponseMessage Send(string method, string token, params string[] nameValues)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Url + method);
            // A null token leaves out the header, which is how login and the unauthenticated
            // checks are sent.
            if (token != null)
            {
                request.Headers.Add("token", token);
            }
            var pairs = new List<KeyValuePair<string, string>>();
            // Names and values alternate: ("a", "1", "b", "2") becomes a=1&b=2. An odd count would
            // throw on nameValues[i + 1].
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                pairs.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            }
            request.Content = new FormUrlEncodedContent(pairs);
            return Client.SendAsync(request).Result;
        }

        public static JObject Call(string method, string token, params string[] nameValues)
        {
            // Any reply body is parsed as a JSON object; a body that is not JSON makes
            // JObject.Parse throw.
            return JObject.Parse(Send(method, token, nameValues).Content.ReadAsStringAsync().Result);
        }

        public static string Md5(string text)
        {
            // Gives 32 lowercase hex digits; login sends this hash in passwordMd5, never the plain
            // password.
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public static string Login(string userName, string password)
        {
            return (string)Call("login", null, "userName", userName, "passwordMd5", Md5(password))["data"];
        }

        public static string AdminToken()
        {
            // Each call logs in again and returns a new token, so a test can log out or refresh
            // its token without disturbing other tests.
            return Login("admin", "admin123");
        }

        public static string NewName()
        {
            // "u" plus the first 8 hex digits of a new GUID, for example "u3f9a0c1b", short enough
            // to serve as both a user name and a folder name.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// 添加用户,密码为 pw,返回 Id
        /// </summary>
        public static string AddUser(string token, string userName, int role)
        {
            // An empty Id asks for a new user. The save reply is not used; the Id is found
            // afterwards by looking the name up in the user list.
            Call("UsersSave", token, "Id", "", "ruleForm", JsonConvert.SerializeObject(new { UserName = userName, Name = userName, Role = role, PassWord = Md5("pw") }));
            return (string)User(token, userName)["Id"];
        }

        public static JToken User(string token, string userName)
        {
            // Only the first 1000 users are searched; returns null when the name is not found.
            return Call("users", token, "pageNumber", "1", "pageSize", "1000")["data"]["list"].FirstOrDefault(r => (string)r["UserName"] == userName);
        }

        /// <summary>
        /// 列出文件夹,dirIds 为从根开始的各级文件夹ID
        /// </summary>
        public static JToken Folder(string token, params string[] dirIds)
        {
            // With no IDs the array serializes as "[]" and lists the root; Folder(t, "A", "B")
            // sends ["A","B"] and lists B inside A.
            return Call("folder", token, "dirIds", JsonConvert.SerializeObject(dirIds))["data"];
        }

        public static JToken Item(JToken list, string name)
        {
            // Returns null when no entry has that name, so a following indexer throws rather than
            // failing an assert.
            return list.FirstOrDefault(r => (string)r["name"] == name);
        }

        /// <summary>
        /// 在备份文件夹里建文件夹,返回完整路径
        /// </summary>
        public static string MakeDir(params string[] names)
        {
            // The names nest, so MakeDir("u1", "a") gives <backup folder>/u1/a; CreateDirectory
            // makes any missing parents and returns an existing directory unchanged.
            return Directory.CreateDirectory(Path.Combine(MainForm.CFfilePath, Path.Combine(names))).FullName;
        }
    }
}
