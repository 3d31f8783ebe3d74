/*
 * Serves a backup file store over HTTP with JSON replies. BackupsWebMethod trims the URL and,
 * unless the endpoint is whitelisted, checks the header token twice: it must be present in the
 * in-memory DbExtension.Tokens map and must pass JWT validation. It then blocks users with Role
 * above 1 from the admin endpoints and hands the request to a private handler. Handlers read
 * RecData parameters, work on the user, folder-permission and file-record entities, and walk the
 * directories under MainForm.CFfilePath, where each path relative to that root, once encrypted,
 * serves as an opaque ID. Each handler replies through responData, responFile or
 * ResponDownloadFile, all of which close the response; GetFile writes audio and video directly
 * instead. Login and refresh add tokens to DbExtension.Tokens, while logout, refresh and password
 * change remove them.
 */
using BackupsServer.FileServer;
using BackupsServer.Utils;
using BackupsServer.WebServer.Entity;
using FileServer;
using FreeSql;
using MyServer.FileServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace BackupsServer.WebServer
{
    /// <summary>
    /// Holds no instance state: the lists and all handlers are static and shared by every request,
    /// and sessions live in DbExtension.Tokens.
    /// </summary>
    public static class MyWebServer
    {
        /// <summary>
        /// Folder and FolderList treat this marker differently. Folder hides any directory whose
        /// name contains it, so "a_back_b" is hidden. FolderList skips only a directory whose name
        /// equals it exactly.
        /// </summary>
        public static string BackfolderStr = "_back";


        //登录白名单
        public static List<string> whitelist = new List<string> { "login", "logout", "refreshtoken","GetImage", "GetFile", "DownloadFile" };
        //仅管理员可用的接口
        public static List<string> adminlist = new List<string> { "folderauths", "FolderAuthUpdata", "users", "UsersForbid", "UserSolve", "UsersDelete", "UsersId", "UsersSave" };
        //ppt的扩展名
        public static List<string> pptList = new List<string> { ".ppt", ".pptx" };

        /// <summary>
        /// Entry point for every web request. The URL is matched case-sensitively against the
        /// whitelist, adminlist and the switch labels, so "Login" does not reach the login handler.
        /// </summary>
        public static void BackupsWebMethod(string Url, RecData data, HttpListenerResponse resp)
        {
            try
            {
                // Strips leading and trailing slashes only, so "/login/" becomes "login", while
                // "api/login" stays unchanged and falls to the 404 branch.
                Url = Url.Trim('/');
                User_Token user_Token = null;
                // Whitelisted endpoints skip this check. GetImage, GetFile and DownloadFile
                // instead validate a token carried inside their encrypted "file" parameter, and
                // logout and refreshtoken read the header themselves.
                if (!whitelist.Contains(Url))
                {

                    Result_Token result_Token = new Result_Token();
                    // The header value is cast to a string array. An empty array produces 419, and
                    // only the first element is used as the token.
                    string[] tokens = (string[])data.Header_Data["token"];
                    if (tokens.Length == 0)
                    {
                        result_Token.resultCode = 419;
                        result_Token.message = "系统异常";
                        result_Token.isValidate = false;
                        responData(result_Token, resp);
                        return;
                    }
                    string token = ValtaRix.FormatToString(tokens[0]);
                    // Validation passes only if the token is still a key in DbExtension.Tokens and
                    // its JWT is neither expired nor invalid.
                    result_Token = ValidateToken(token);
                    if (!result_Token.isValidate)
                    {
                        responData(result_Token, resp);
                        return;
                    }
                    // The user comes from the JWT payload created at login or refresh, so the Role
                    // tested below is the role at that moment, not the one currently in the
                    // database.
                    user_Token = (User_Token)result_Token.data;
                    // Only Role 0 or 1 counts as admin. For example, a Role 2 user calling "users"
                    // receives 315 and the handler never runs.
                    if (adminlist.Contains(Url) && user_Token.Role > 1)
                    {
                        responData(new Result(315, "非管理员", null), resp);
                        return;
                    }
                }
                // For whitelisted URLs user_Token is still null here, and none of the handlers for
                // those URLs take it as a parameter.
                switch (Url)
                {
                    case "refreshtoken":
                        BackupsWebMethod_RefreshToken(data, resp);
                        break;
                    case "login":
                        BackupsWebMethod_Login(data, resp);
                        break;
                    case "logout":
                        BackupsWebMethod_Logout(data, resp);
                        break;
                    case "UserPassword":
                        BackupsWebMethod_UserPassword(user_Token, data, resp);
                        break;
                    case "profile":
                        BackupsWebMethod_Profile(user_Token, data, resp);
                        break;
                    case "GetImage":
                        BackupsWebMethod_GetImage(data, resp);
                        break;
                    case "GetFile":
                        BackupsWebMethod_GetFile(data, resp);
                        break;
                    case "DownloadFile":
                        BackupsWebMethod_DownloadFile(data, resp);
                        break;
                    case "folder":
                        BackupsWebMethod_Folder(user_Token, data, resp);
                        break;
                    case "folderauths":
                        BackupsWebMethod_FolderAuths(user_Token, data, resp);
                        break;
                    case "FolderAuthUpdata":
                        BackupsWebMethod_FolderAuthUpdata(user_Token, data, resp);
                        break;
                    case "folderlist":
                        BackupsWebMethod_FolderList(user_Token, data, resp);
                        break;
                    case "users":
                        BackupsWebMethod_Users(user_Token, data, resp);
                        break;
                    case "UsersForbid":
                        BackupsWebMethod_UsersForbid(data, resp);
                        break;
                    case "UserSolve":
                        BackupsWebMethod_UserSolve(data, resp);
                        break;
                    case "UsersDelete":
                        BackupsWebMethod_UsersDelete(data, resp);
                        break;
                    case "UsersId":
                        BackupsWebMethod_UsersId(data, resp);
                        break;
                    case "FileRecord":
                        BackupsWebMethod_FileRecord(data, resp);
                        break;
                    case "UserToken":
                        BackupsWebMethod_UserToken(user_Token, data, resp);
                        break;
                    case "UsersSave":
                        BackupsWebMethod_UsersSave(data, resp);
                        break;
                    // Unknown URLs get 404 inside the JSON body. The HTTP status stays 200 because
                    // responData always sets 200.
                    default:
                        responData(new Result(404, "接口不存在", null), resp);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception a handler does not catch, such as a failed bool.Parse, a missing
                // dictionary key or an IO error, ends up here as a generic 500 JSON reply, with
                // only the message logged.
                ValtaRix.Writelog("文件接口异常," + ex.Message);
                responData(new Result(500, "接口异常", null), resp);
            }
        }

        #region 不对外公共方法

        /// <summary>
        /// 文件记录
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="fileName"></param>
        /// <param name="fileSize"></param>
        /// <param name="filePath"></param>
        public static void FileRecordAdd(string computer, string fileName, string fileSize, string filePath)
        {
            // Builds one upload record with a random 40-character Id and stores the size as the
            // string it was given. Save persists it through the entity's own data access.
            FileRecordEntity fileRecord = new FileRecordEntity();
            fileRecord.Id = GetRandom.getRandomString(40);
            fileRecord.Computer = computer;
            fileRecord.FileName = fileName;
            fileRecord.FileSize = fileSize;
            fileRecord.FilePath = filePath;
            fileRecord.Save();
        }

        /// <summary>
        /// 文件记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_FileRecord(RecData data, HttpListenerResponse resp)
        {
            // Returns one page of upload records, newest first, along with the total row count.
            Result result = new Result();
            //页码,当前第几页
            int pageNumber = ValtaRix.FormatToInt(data.Param_Data["pageNumber"]);
            //每页条数
            int pageSize = ValtaRix.FormatToInt(data.Param_Data["pageSize"]);

            // The total counts every record with no filter, so the client can compute the number
            // of pages from the same set it is paging through.
            long total = FileRecordEntity.Select.Count();

            // FreeSql's Page takes a 1-based page number and a page size. With pageNumber 2 and
            // pageSize 10 this returns rows 11–20 in descending CreateTime order.
            DataTable dataTable = FileRecordEntity.Select.OrderByDescending(r => r.CreateTime).Page(pageNumber, pageSize).ToDataTable();

            var d = new Dictionary<string, object> { { "list", dataTable }, { "totalCount", total }, { "currPage", pageNumber } };
            result.resultCode = 200;
            result.data = d;
            result.message = "上传记录获取完成";
            responData(result, resp);
        }

        /// <summary>
        /// 验证当前用户是否为管理员
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UserToken(User_Token user, RecData data, HttpListenerResponse resp)
        {
            // Looks up the entity stored at login for this token rather than the JWT payload. Both
            // answers use code 200; the boolean in data carries the result.
            UserEntity userEntity = DbExtension.Tokens[user.token];
            if (userEntity == null)
            {
                responData(new Result(200, "非管理员", false), resp);
                return;
            }
            if (userEntity.Role > 1)
            {
                responData(new Result(200, "非管理员", false), resp);
                return;
            }
            responData(new Result(200, "管理员运行进入后台", true), resp);
        }





        /// <summary>
        /// 文件夹权限修改
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_FolderAuthUpdata(User_Token user, RecData data, HttpListenerResponse resp)
        {
            // Sets one user's permission on one folder and, if IsInherit is true, on every folder
            // beneath it.
            Result result = new Result();
            //账号ID
            string UserId = ValtaRix.FormatToString(data.Param_Data["UserId"]);
            // Find looks the user up by primary key. An unknown id is rejected before any
            // permission row is touched.
            UserEntity userEntity = UserEntity.Find(UserId);
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "账号ID不存在";
                responData(result, resp);
                return;
            }
            //文件ID
            string _FolderId = ValtaRix.FormatToString(data.Param_Data["FolderId"]);
            //文件权限
            int _FolderAuth = ValtaRix.FormatToInt(data.Param_Data["FolderAuth"]);
            //是否同步
            bool IsInherit = bool.Parse(ValtaRix.FormatToString(data.Param_Data["IsInherit"]));
            List<FolderAuthEntity> folderAuthEntities = new List<FolderAuthEntity>();
            //获取文件夹路径
            string FolderPath = ValtaRix.String_Decrypt(_FolderId, "");
            //根目录
            if (FolderPath == "/")
            {
                FolderPath = MainForm.CFfilePath;
            }
            else
            {
                // Rebuilds the absolute path so the recursive walk can list real subdirectories.
                // For root D:\store and "A\B" this gives D:\store\A\B.
                FolderPath = MainForm.CFfilePath + Path.DirectorySeparatorChar + FolderPath;
            }
            // GetFolderAuth deletes the user's existing row for this folder right away and returns
            // a new, unsaved row, so the table holds at most the new value once the insert below
            // runs.
            FolderAuthEntity folderAuthEntity = GetFolderAuth(userEntity, _FolderId, _FolderAuth);
            folderAuthEntities.Add(folderAuthEntity);
            if (IsInherit)
            {
                // Appends one row for every descendant directory, depth first. AuthPower checks
                // only the exact folder ID, so child folders need rows of their own.
                GetFolderId(userEntity, _FolderId, _FolderAuth, ref folderAuthEntities, FolderPath);
            }

            //批量新增
            DbExtension.freeSql.Insert<FolderAuthEntity>(folderAuthEntities).ExecuteInserted();

            result.resultCode = 200;
            result.message = "权限修改完成";
            // Returns the enum member's name produced by ToString, not its number.
            result.data = folderAuthEntity.FolderAuth.ToString();
            responData(result, resp);
        }

        /// <summary>
        /// 递归获取文件夹
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="FolderId"></param>
        /// <param name="_FolderAuth"></param>
        /// <param name="folderAuthEntities"></param>
        /// <param name="path"></param>
        private static void GetFolderId(UserEntity userEntity, string FolderId, int _FolderAuth, ref List<FolderAuthEntity> folderAuthEntities, string path)
        {

            // Each subdirectory's ID is built the same way Folder and FolderList build it: the
            // full path with the root prefix removed, then encrypted. The incoming FolderId value
            // is overwritten and never read. For example, D:\store\A\B under root D:\store yields
            // the ID of "A\B".
            string[] dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                FolderId = ValtaRix.String_Encrypt(directoryInfo.FullName.Replace(MainForm.CFfilePath + Path.DirectorySeparatorChar, ""), "CHANGEME");

                FolderAuthEntity folderAuthEntity = GetFolderAuth(userEntity, FolderId, _FolderAuth);

                folderAuthEntities.Add(folderAuthEntity);

                // Recurses into each child, so the list grows by one row per directory at every
                // depth below the starting folder.
                GetFolderId(userEntity, FolderId, _FolderAuth, ref folderAuthEntities, dir);
            }
        }


        /// <summary>
        /// 获取权限实体
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="FolderId"></param>
        /// <param name="_FolderAuth"></param>
        /// <returns></returns>
        private static FolderAuthEntity GetFolderAuth(UserEntity userEntity, string FolderId, int _FolderAuth)
        {
            // FreeSql's First returns null when no row matches. Only the first matching row for
            // this user and folder is deleted.
            FolderAuthEntity folderAuthEntity1 = FolderAuthEntity.Where(r => userEntity.Id == r.UserId && FolderId == r.FolderId).First();
            if (folderAuthEntity1 != null)
            {
                folderAuthEntity1.Delete();
            }

            // The int is cast to FolderAuth without a range check, so any number the client sends
            // is stored as that enum value.
            return new FolderAuthEntity
            {
                Id = GetRandom.getRandomString(40),
                UserId = userEntity.Id,
                FolderId = FolderId,
                FolderAuth = (FolderAuth)_FolderAuth,
            };
        }

        /// <summary>
        /// 文件夹权限列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_FolderAuths(User_Token user, RecData data, HttpListenerResponse resp)
        {
            // Lists active non-admin users on one page, each with their permission on the given
            // folder.
            try
            {
                Result result = new Result();
                Dictionary<string, object> d = new Dictionary<string, object>();
                //文件夹ID
                string folderId = ValtaRix.FormatToString(data.Param_Data["folderId"]);


                //页码,当前第几页
                int pageNumber = ValtaRix.FormatToInt(data.Param_Data["pageNumber"]);
                //每页条数
                int pageSize = ValtaRix.FormatToInt(data.Param_Data["pageSize"]);

                // With no folder chosen, the handler returns an empty page with totalCount 0 and
                // currPage 1, and does not query the database.
                if (folderId == "")
                {
                    d.Add("list", new List<FolderAuthVo>());
                    d.Add("totalCount", 0);
                    d.Add("currPage", 1);
                    result.resultCode = 200;
                    result.data = d;
                    result.message = "文件夹权限获取完成";
                    responData(result, resp);
                    return;
                }

                // Disabled users and the user named "admin" are excluded. The count and the page
                // below use the same filter, so the totals match the listed rows.
                long total = UserEntity.Where(r => r.IsDisable == false && r.UserName != "admin").Count();

                List<UserEntity> list = UserEntity.Where(r => r.IsDisable == false && r.UserName != "admin").Page(pageNumber, pageSize).ToList();

                // All permission rows for this folder are loaded once and matched to users in
                // memory, not queried per user.
                List<FolderAuthEntity> folderAuthEntities = FolderAuthEntity.Select.Where(r => r.FolderId == folderId).ToList();



                // The JSON round trip copies each UserEntity into a FolderAuthVo by matching
                // property names.
                List<FolderAuthVo> folderAuths = JsonConvert.DeserializeObject<List<FolderAuthVo>>(JsonConvert.SerializeObject(list));
                folderAuths.ForEach(a =>
                {
                    // A user with no row for this folder is shown as 无权限, with the requested
                    // folderId filled in, so every listed user carries a value.
                    var temp = folderAuthEntities.Where(r => r.UserId == a.Id).FirstOrDefault();
                    if (temp != null)
                    {
                        a.FolderAuth = temp.FolderAuth;
                        a.FolderId = temp.FolderId;
                    }
                    else
                    {
                        a.FolderAuth = FolderAuth.无权限;
                        a.FolderId = folderId;
                    }

                });




                d.Add("list", folderAuths);
                d.Add("totalCount", total);
                d.Add("currPage", pageNumber);
                result.resultCode = 200;
                result.data = d;
                result.message = "文件夹权限获取完成";
                responData(result, resp);
            }
            catch (Exception ex)
            {
                // This local catch reports a 500 with a permission-specific message instead of the
                // dispatcher's generic one.
                responData(new Result { resultCode = 500, message = "文件夹权限获取异常" }, resp);
                ValtaRix.Writelog("异常信息,文件夹权限获取异常," + ex.Message);
            }

        }


        /// <summary>
        /// 用户保存
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UsersSave(RecData data, HttpListenerResponse resp)
        {
            // Creates a user when Id is empty, otherwise edits that user. User fields come from
            // the JSON object in ruleForm.
            Result result = new Result();
            //账号ID,为空表示新增
            string Id = ValtaRix.FormatToString(data.Param_Data["Id"]);

            //用户名
            Dictionary<string, object> ruleForm = JsonConvert.DeserializeObject<Dictionary<string, object>>(ValtaRix.FormatToString(data.Param_Data["ruleForm"]));
            //新增
            if (Id == "")
            {
                // UserName must be unique. On create, any existing row with that name rejects the
                // request with 315.
                long count = UserEntity.Where(r => r.UserName == ValtaRix.FormatToString(ruleForm["UserName"])).Count();
                if (count > 0)
                {
                    result.resultCode = 315;
                    result.message = "用户名—" + ValtaRix.FormatToString(ruleForm["UserName"]) + "已存在";
                    responData(result, resp);
                    return;
                }
                UserEntity userEntity1 = new UserEntity();
                userEntity1.Id = GetRandom.getRandomString(40);
                userEntity1.Name = ValtaRix.FormatToString(ruleForm["Name"]);
                userEntity1.UserName = ValtaRix.FormatToString(ruleForm["UserName"]);
                // Role is stored as sent. The dispatcher later treats 0 and 1 as admin and
                // anything higher as non-admin.
                userEntity1.Role = ValtaRix.FormatToInt(ruleForm["Role"]);
                // The password is stored exactly as received. Login compares it directly with the
                // passwordMd5 parameter, so the client must send the same form in both places.
                userEntity1.PassWord = ValtaRix.FormatToString(ruleForm["PassWord"]);
                userEntity1.Save();
                result.resultCode = 200;
                result.message = "添加成功";
                responData(result, resp);
                return;
            }
            UserEntity userEntity = UserEntity.Find(Id);
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "用户名不存在";
                responData(result, resp);
                return;
            }
            // The uniqueness check on edit excludes this user's own row, so keeping the current
            // name passes while taking another user's name fails.
            long count1 = UserEntity.Where(r => r.UserName == ValtaRix.FormatToString(ruleForm["UserName"]) && r.Id != Id).Count();
            if (count1 > 0)
            {
                result.resultCode = 315;
                result.message = "用户名—" + ValtaRix.FormatToString(ruleForm["UserName"]) + "已存在";
                responData(result, resp);
                return;
            }
            userEntity.Name = ValtaRix.FormatToString(ruleForm["Name"]);
            userEntity.UserName = ValtaRix.FormatToString(ruleForm["UserName"]);
            userEntity.Role = ValtaRix.FormatToInt(ruleForm["Role"]);
            // isResetting is required on every edit. NewPassWord is read only when it is true;
            // otherwise the stored password is kept.
            bool isResetting = bool.Parse(ValtaRix.FormatToString(ruleForm["isResetting"]));
            if (isResetting)
            {
                userEntity.PassWord = ValtaRix.FormatToString(ruleForm["NewPassWord"]);
            }

            // Tokens already issued to this user are not touched here, so their JWT payload keeps
            // the old Role and names.
            userEntity.Update();
            result.resultCode = 200;
            result.message = "修改成功";
            responData(result, resp);
        }

        /// <summary>
        /// 用户列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_Users(User_Token user, RecData data, HttpListenerResponse resp)
        {
            // Returns one page of all users, including disabled users and admin, unlike the
            // FolderAuths list.
            Result result = new Result();
            //页码,当前第几页
            int pageNumber = ValtaRix.FormatToInt(data.Param_Data["pageNumber"]);
            //每页条数
            int pageSize = ValtaRix.FormatToInt(data.Param_Data["pageSize"]);

            long total = UserEntity.Select.Count();

            DataTable dataTable = UserEntity.Select.Page(pageNumber, pageSize).ToDataTable();
            // Drops the password column before the table is serialized. DataTable.Columns.Remove
            // throws if the column is absent.
            dataTable.Columns.Remove("PassWord");

            var d = new Dictionary<string, object> { { "list", dataTable }, { "totalCount", total }, { "currPage", pageNumber } };
            result.resultCode = 200;
            result.data = d;
            result.message = "操作员列表获取完成";
            responData(result, resp);
        }


        /// <summary>
        /// 获取单一用户
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UsersId(RecData data, HttpListenerResponse resp)
        {
            Result result = new Result();
            string Id = ValtaRix.FormatToString(data.Param_Data["Id"]);
            UserEntity userEntity = UserEntity.Find(Id);
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "用户名不存在";
                responData(result, resp);
                return;
            }
            result.resultCode = 200;
            // The JSON round trip turns the entity into a dictionary so the PassWord key can be
            // removed before the reply.
            Dictionary<string, object> user = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(userEntity));
            user.Remove("PassWord");
            result.data = user;
            result.message = "获取成功";
            responData(result, resp);



        }

        /// <summary>
        /// 用户启用
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UserSolve(RecData data, HttpListenerResponse resp)
        {
            Result result = new Result();
            string Id = ValtaRix.FormatToString(data.Param_Data["Id"]);
            UserEntity userEntity = UserEntity.Find(Id);
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "用户名不存在";
                responData(result, resp);
                return;
            }

            // Clears the disabled flag. Login checks this flag before the password, so the user
            // can log in again right after this update.
            userEntity.IsDisable = false;
            userEntity.Update();
            result.resultCode = 200;
            result.message = "启用成功";
            responData(result, resp);

        }


        /// <summary>
        /// 用户批量删除
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UsersDelete(RecData data, HttpListenerResponse resp)
        {
            Result result = new Result();
            //用户Id
            List<string> ids = JsonConvert.DeserializeObject<List<string>>(ValtaRix.FormatToString(data.Param_Data["Ids"]));
            // The admin account is found by UserName, not Role. If its Id is in the list, the
            // whole batch is refused and nothing is deleted.
            UserEntity userEntity = UserEntity.Where(r => r.UserName == "admin").ToOne();
            if (ids.Contains(userEntity.Id))
            {
                result.resultCode = 315;
                result.message = "删除失败,超级管理员(admin)无法删除";
                responData(result, resp);
                return;
            }
            // Deletes all listed users in one statement with an IN condition. Ids that match no
            // user are ignored.
            UserEntity.Where(r => ids.Contains(r.Id)).ToDelete().ExecuteAffrows();
            result.resultCode = 200;
            result.message = "删除成功";
            responData(result, resp);
        }

        /// <summary>
        /// 用户禁用
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UsersForbid(RecData data, HttpListenerResponse resp)
        {
            Result result = new Result();
            string Id = ValtaRix.FormatToString(data.Param_Data["Id"]);
            UserEntity userEntity = UserEntity.Find(Id);
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "用户名不存在";
                responData(result, resp);
                return;
            }

            // Protection rests on the name "admin" alone. Other users with Role 0 or 1 can still
            // be disabled.
            if (userEntity.UserName == "admin")
            {
                result.resultCode = 315;
                result.message = "超级管理员无法禁用";
                responData(result, resp);
                return;
            }

            // The flag blocks future logins only. Tokens already in DbExtension.Tokens stay valid
            // until they expire or are removed.
            userEntity.IsDisable = true;
            userEntity.Update();
            result.resultCode = 200;
            result.message = "禁用成功";
            responData(result, resp);

        }

        /// <summary>
        /// 密码修改
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_UserPassword(User_Token user, RecData data, HttpListenerResponse resp)
        {
            Result result = new Result();

            //原始密码
            string originalPassword = ValtaRix.FormatToString(data.Param_Data["originalPassword"]);
            //新密码
            string newPassword = ValtaRix.FormatToString(data.Param_Data["newPassword"]);

            // Looks the user up by the id in the JWT payload. First returns null if that user has
            // since been deleted.
            UserEntity userEntity = UserEntity.Where(r => user.UserId == r.Id).First();
            if (userEntity == null)
            {
                result.resultCode = 315;
                result.message = "用户名不存在";
                responData(result, resp);
                return;
            }
            // The old password must equal the stored string exactly, as sent in the same form
            // Login uses.
            if (userEntity.PassWord != originalPassword)
            {
                result.resultCode = 315;
                result.message = "密码错误";
                responData(result, resp);
                return;
            }
            userEntity.PassWord = newPassword;
            // Update reports success as a bool. On failure the stored password on disk keeps its
            // old value and the token stays active.
            bool isSuccess = userEntity.Update();
            if (!isSuccess)
            {
                result.resultCode = 315;
                result.message = "密码修改失败";


                responData(result, resp);
                return;
            }
            result.resultCode = 200;
            result.message = "密码修改成功";

            // Only the token used for this request is revoked, so the client must log in again.
            // Any other token of the same user stays in the map.
            DbExtension.Tokens.Remove(user.token);
            responData(result, resp);

        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_DownloadFile(RecData data, HttpListenerResponse resp)
        {
            try
            {
                // The "file" parameter is the encrypted JSON built by Folder, holding fileName,
                // parentId and token. A bad value fails here and ends in this method's catch.
                Dictionary<string, string> file = JsonConvert.DeserializeObject<Dictionary<string, string>>(ValtaRix.String_Decrypt(ValtaRix.FormatToString(data.Param_Data["file"]), "CHANGEME"));
                string token = "";
                // A missing token key leaves an empty token, which ValidateToken checks like any
                // other value.
                if (file.ContainsKey("token"))
                {
                    token = file["token"];
                }
                Result_Token result_Token = ValidateToken(token);
                if (!result_Token.isValidate)
                {
                    responData(result_Token, resp);
                    return;
                }

                // Folder encrypts the file's ID a second time to form fileName. This decryption
                // recovers the ID, and the one below recovers the relative path.
                string fileName = ValtaRix.String_Decrypt(ValtaRix.FormatToString(file["fileName"]), "CHANGEME");
                string path = MainForm.CFfilePath;

                if (!Directory.Exists(path))
                {
                    responData(new Result(315, "文件夹不存在", null), resp);
                    return;
                }

                string _fileName = ValtaRix.String_Decrypt(fileName, "");

                // The relative path serves as the search pattern under the root, so "*" and "?" in
                // it match as wildcards. Only the first match is served.
                string[] files = Directory.GetFiles(path, _fileName);
                if (files.Length == 0)
                {
                    responData(new Result(315, "文件不存在", null), resp);
                    return;
                }

                // Sends the file as an attachment with status 202 and an explicit Content-Length.
                ResponDownloadFile(files[0], resp);

            }
            catch (Exception ex)
            {
                ValtaRix.Writelog("BackupsWebMethod_DownloadFile——文件下载接口异常," + ex.Message);
                // Every failure is reported as "file does not exist" with code 500, including a
                // bad token payload or an IO error.
                responData(new Result(500, "文件不存在", null), resp);
            }
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_GetImage(RecData data, HttpListenerResponse resp)
        {
            try
            {
                // Follows the same decode and token steps as DownloadFile, but serves the file
                // inline through responFile.
                Dictionary<string, string> file = JsonConvert.DeserializeObject<Dictionary<string, string>>(ValtaRix.String_Decrypt(ValtaRix.FormatToString(data.Param_Data["file"]), "CHANGEME"));
                string token = "";
                if (file.ContainsKey("token"))
                {
                    token = file["token"];
                }
                Result_Token result_Token = ValidateToken(token);
                if (!result_Token.isValidate)
                {
                    responData(result_Token, resp);
                    return;
                }

                string fileName = ValtaRix.String_Decrypt(ValtaRix.FormatToString(file["fileName"]), "CHANGEME");
                string path = MainForm.CFfilePath;

                if (!Directory.Exists(path))
                {
                    responData(new Result(315, "文件夹不存在", null), resp);
                    return;
                }

                // Second decryption: it turns the file ID back into the path relative to the
                // storage root.
                string _fileName = ValtaRix.String_Decrypt(fileName, "");


                string[] files = Directory.GetFiles(path, _fileName);
                if (files.Length == 0)
                {
                    responData(new Result(315, "文件不存在", null), resp);
                    return;
                }

                // responFile sets the FileName and IsFile headers instead of Content-Disposition.
                responFile(files[0], resp);
            }
            catch (Exception ex)
            {
                ValtaRix.Writelog("BackupsWebMethod_GetImage——图片获取接口异常," + ex.Message);
                responData(new Result(500, "文件不存在", null), resp);
            }
        }

        /// <summary>
        /// 文件获取
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_GetFile(RecData data, HttpListenerResponse resp)
        {

            // Has no try/catch of its own, so a bad parameter or an IO error reaches the
            // dispatcher's catch and comes back as a generic 500.
            Dictionary<string, string> file = JsonConvert.DeserializeObject<Dictionary<string, string>>(ValtaRix.String_Decrypt(ValtaRix.FormatToString(data.Param_Data["file"]), "CHANGEME"));
            string token = "";
            if (file.ContainsKey("token"))
            {
                token = file["token"];
            }
            Result_Token result_Token = ValidateToken(token);
            if (!result_Token.isValidate)
            {
                responData(result_Token, resp);
                return;
            }

            // First decryption: it turns the fileName carried in the payload back into the file
            // ID.
            string fileName = ValtaRix.String_Decrypt(ValtaRix.FormatToString(file["fileName"]), "CHANGEME");


            string path = MainForm.CFfilePath;
            if (!Directory.Exists(path))
            {
                responData(new Result(315, "文件夹不存在", null), resp);

                return;
            }
            // Second decryption: it turns the ID into the relative path used as the search pattern
            // below.
            string _fileName = ValtaRix.String_Decrypt(fileName, "");


            string[] files = Directory.GetFiles(path, _fileName);
            if (files.Length == 0)
            {
                responData(new Result(315, "文件不存在", null), resp);
                return;
            }

            // Audio and video skip responFile. They are streamed as an attachment without
            // Content-Length or CORS headers, and the HTTP status stays at its default.
            if (IsAudioOrVideo(files[0]))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(files[0]);
                string name = Path.GetFileName(files[0]);
                // The file name is URL-encoded, so a name such as "a b.mp3" goes out as "a+b.mp3".
                resp.Headers["Content-Disposition"] = "attachment; filename=" + HttpUtility.UrlEncode(name);
                resp.ContentType = FileExtensionContentTypeProvider.Mappings[Path.GetExtension(files[0])];

                using (System.IO.FileStream fileStream = fileInfo.OpenRead())
                {
                    fileStream.CopyTo(resp.OutputStream);
                    fileStream.Close();
                }
                // Closing the response here ends the request; the return prevents a second write
                // through responFile.
                resp.Close();
                return;
            }
            responFile(files[0], resp);
        }

        /// <summary>
        /// 是否是音视频
        /// </summary>
        /// <param name="filePath"></param>
        public static bool IsAudioOrVideo(string filePath)
        {
            // Extension keeps the leading dot and the case found on disk. Array Contains compares
            // ordinally, so "clip.MP4" is not matched and goes through responFile instead.
            FileInfo fileInfo = new FileInfo(filePath);
            string suffix = fileInfo.Extension;
            //音频
            string[] auio = new string[] { ".mp3", ".wav", ".flac", ".aac", ".m4a", ".ogg", ".wma", ".ape", ".aiff", ".aac", ".cdda", ".fla", ".m4b", ".m4p", ".mp2", ".mpa", ".mpc", ".mpp" };

            //视频
            string[] video = new string[] { ".mp4", ".avi", ".flv", ".wmv", ".mov", ".rmvb", ".3gp", ".mkv", ".vob", ".mpg", ".dvd", ".iso", ".vcd", ".divx", ".xvid", ".asf", ".qt", ".ram", ".rvb", ".srt", ".mod" };
            if (auio.Contains(suffix) || video.Contains(suffix))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证权限
        /// </summary>
        /// <param name="user"></param>
        /// <param name="FolderId"></param>
        /// <returns></returns>
        public static bool AuthPower(User_Token user, string FolderId)
        {
            // The user named "admin" passes every check. Anyone else needs a row for this exact
            // folder ID with a value above 无权限, compared by the enum's underlying number.
            if (user.loginUserName != "admin")
            {
                // No parent or child folder is consulted, so a permission on "A" says nothing
                // about "A\B". That is why FolderAuthUpdata can write rows for descendants.
                if (FolderAuthEntity.Where(r => r.FolderId == FolderId && r.UserId == user.UserId && r.FolderAuth > FolderAuth.无权限).First() == null)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_Folder(User_Token user, RecData data, HttpListenerResponse resp)
        {
            //dirIds传递过来的是dir的id，为了安全id是使用加密方式传递，真实路径是文件夹相对路径。
            //例如传递dirIds=[gXT/RjUfi3w/hAB8/xfbtB9M, KqyzyrUoMlFvfnkmA+LWhKx/E3wlhZC3] ,
            //那么拼接出来真是路径是教学资料\小星星\
            List<string> dirId = JsonConvert.DeserializeObject<List<string>>(ValtaRix.FormatToString(data.Param_Data["dirIds"]));

            //文件目录
            string path = MainForm.CFfilePath;

            //子文件夹ID
            string ID = "";
            //如果传过来文件夹目录，取最后一级目录
            if (dirId.Count > 0)
            {
                // Only the last ID is decoded. It already holds the full relative path, so the
                // earlier ID values are never read.
                ID = dirId[dirId.Count - 1];
                path = Path.Combine(path, ValtaRix.String_Decrypt(ID, ""));

                // The permission check runs on the requested folder before its existence is
                // checked, so a non-admin without rights gets 315 even for a missing folder.
                if (!AuthPower(user, ID))
                {
                    responData(new Result(315, "无权限访问当前文件夹", null), resp);
                    return;
                }
            }
            else
            {
                // The root ID is the encrypted "/". Folder permissions set on the root through
                // FolderList's root node are stored under this value.
                ID = ValtaRix.String_Encrypt("/", "CHANGEME");
            }

            // A missing directory, for example one deleted after the client received its ID,
            // returns 315 rather than throwing.
            if (!Directory.Exists(path))
            {
                responData(new Result(315, "文件夹不存在", null), resp);

                return;
            }

            // Subfolders are shown if the user has permission on each one, even when the current
            // folder itself is not permitted.
            string[] dirs = Directory.GetDirectories(path);
            List<FolderOrFile> folders = new List<FolderOrFile>();
            foreach (string dir in dirs)
            {
                DirectoryInfo di = new DirectoryInfo(dir);
                FolderOrFile folderOrFile = new FolderOrFile();
                // 组装文件ID
                folderOrFile.id = ValtaRix.String_Encrypt(di.FullName.Replace(MainForm.CFfilePath + Path.DirectorySeparatorChar, ""), "CHANGEME");
                folderOrFile.name = di.Name;
                // 如果是文件夹，返回true
                folderOrFile.isDir = true;
                folderOrFile.type = "dir";

                // Folders whose name contains BackfolderStr are never listed here, whatever the
                // permissions.
                if (!folderOrFile.name.Contains(BackfolderStr))
                {
                    //验证文件夹权限
                    if (AuthPower(user, folderOrFile.id))
                    {
                        folders.Add(folderOrFile);
                    }
                }

            }

            // Files are listed only with permission on the current folder. Without it the reply
            // holds just the permitted subfolders.
            if (AuthPower(user, ID))
            {
                string[] Files = Directory.GetFiles(path);
                foreach (string file in Files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    FolderOrFile folderOrFile = new FolderOrFile();
                    // 组装文件ID
                    folderOrFile.id = ValtaRix.String_Encrypt(fileInfo.FullName.Replace(MainForm.CFfilePath + Path.DirectorySeparatorChar, ""), "CHANGEME");
                    // fileName is the ID encrypted once more. The file endpoints therefore decrypt
                    // twice to reach the relative path.
                    folderOrFile.fileName = ValtaRix.String_Encrypt(folderOrFile.id, "CHANGEME");
                    folderOrFile.suffix = fileInfo.Extension.Trim('.');
                    folderOrFile.name = fileInfo.Name;
                    // IsRealImage opens every file through System.Drawing, so listing a large
                    // folder loads each file once.
                    folderOrFile.isImg = IsRealImage(file);
                    // parentId is built from the absolute directory path, unlike id, which is
                    // built from the path relative to the root.
                    folderOrFile.parentId = ValtaRix.String_Encrypt(fileInfo.DirectoryName, "CHANGEME");
                    // The url embeds the caller's current token, so image and file requests need
                    // no header. A url stops working once that token leaves DbExtension.Tokens
                    // through logout, refresh or a password change.
                    if (folderOrFile.isImg)
                    {
                        string picInfo = JsonConvert.SerializeObject(new Dictionary<string, string> { { "fileName", folderOrFile.fileName }, { "parentId", folderOrFile.parentId }, { "token", user.token } });
                        folderOrFile.url = "file=" + ValtaRix.String_Encrypt(picInfo, "CHANGEME");
                    }
                    if (!folderOrFile.isImg)
                    {
                        string picInfo = JsonConvert.SerializeObject(new Dictionary<string, string> { { "fileName", folderOrFile.fileName }, { "parentId", folderOrFile.parentId }, { "token", user.token } });
                        folderOrFile.url = "file=" + ValtaRix.String_Encrypt(picInfo, "CHANGEME");
                    }
                    folderOrFile.type = fileInfo.Extension.Trim('.');
                    folderOrFile.size = fileInfo.Length;
                    // The file's creation time is formatted in local time as year-month-day
                    // hour:minute:second.
                    folderOrFile.putTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                    folders.Add(folderOrFile);

                }
            }

            responData(new Result(200, "获取文件列表完成", folders), resp);

        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_FolderList(User_Token user, RecData data, HttpListenerResponse resp)
        {
            // Returns the full directory tree with no permission filtering, under a single root
            // node.
            string path = MainForm.CFfilePath;
            if (!Directory.Exists(path))
            {
                responData(new Result(315, "文件夹不存在", null), resp);

                return;
            }
            List<FolderTree> folderTrees = GetFolder(path);
            FolderTree folderTree = new FolderTree();
            // The root node's value is the same encrypted "/" that Folder uses for the root, so
            // permissions set on it match.
            folderTree.value = ValtaRix.String_Encrypt("/", "CHANGEME");
            folderTree.label = "根目录";
            folderTree.items = folderTrees;
            responData(new Result(200, "获取文件夹列表完成", new List<FolderTree> { folderTree }), resp);

        }

        /// <summary>
        /// 获取文件夹列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static List<FolderTree> GetFolder(string filePath)
        {
            // Recurses once per directory level. Each node's value is the encrypted path relative
            // to the root, the same ID that Folder and FolderAuthUpdata use.
            string[] fileDirs = Directory.GetDirectories(filePath);
            List<FolderTree> folderTrees = new List<FolderTree>();
            foreach (var fileDir in fileDirs)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(fileDir);
                // Only a directory named exactly BackfolderStr is skipped, along with its whole
                // subtree.
                if (ValtaRix.FormatToString(directoryInfo.Name) == BackfolderStr)
                {
                    continue;
                }

                FolderTree folderTree1 = new FolderTree();
                folderTree1.value = ValtaRix.String_Encrypt(directoryInfo.FullName.Replace(MainForm.CFfilePath + Path.DirectorySeparatorChar, ""), "CHANGEME");
                folderTree1.label = directoryInfo.Name;
                folderTree1.items = GetFolder(fileDir);
                folderTrees.Add(folderTree1);
            }
            return folderTrees;
        }



        /// <summary>
        /// 用户退出
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_Logout(RecData data, HttpListenerResponse resp)
        {

            // Logout is whitelisted, so it reads the header itself. It succeeds even when the
            // token is unknown or already expired.
            Result_Token result_Token = new Result_Token();
            string[] tokens = (string[])data.Header_Data["token"];
            if (tokens.Length == 0)
            {
                result_Token.resultCode = 419;
                result_Token.message = "系统异常";
                result_Token.isValidate = false;
                responData(result_Token, resp);
                return;
            }
            //获取TOKEN
            string token = ValtaRix.FormatToString(tokens[0]);

            // Removing the token from the map makes every later request with it fail in
            // ValidateToken, even while its JWT is still valid.
            if (DbExtension.Tokens.ContainsKey(token))
            {
                DbExtension.Tokens.Remove(token);
            }

            responData(new Result(200, "成功", null), resp);



        }
        /// <summary>
        /// 获取个人信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_Profile(User_Token user, RecData data, HttpListenerResponse resp)
        {

            // Returns the User_Token decoded from the JWT, including the raw token string attached
            // by ValidateToken.
            responData(new Result(200, "成功", user), resp);

        }

        /// <summary>
        /// 刷新Token
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_RefreshToken(RecData data, HttpListenerResponse resp)
        {

            // Being whitelisted, refresh does not run ValidateToken. A token that is still in the
            // map can be refreshed even if its JWT has expired.
            Result_Token result_Token = new Result_Token();
            string[] tokens = (string[])data.Header_Data["token"];
            if (tokens.Length == 0)
            {
                result_Token.resultCode = 419;
                result_Token.message = "系统异常";
                result_Token.isValidate = false;
                responData(result_Token, resp);
                return;
            }
            string token = ValtaRix.FormatToString(tokens[0]);

            if (!DbExtension.Tokens.ContainsKey(token))
            {
                result_Token.resultCode = 419;
                result_Token.message = "";
                result_Token.isValidate = false;
                responData(result_Token, resp);
                return;
            }
            // The new token is built from the entity stored at login, not from a fresh database
            // read, so changes made to the user since then are not picked up.
            UserEntity userEntity = DbExtension.Tokens[token];
            // The old token is removed before the new one is created, so once refreshed it is
            // rejected everywhere.
            DbExtension.Tokens.Remove(token);
            // 生成新token
            token = Token.CreateJwtToken(
                 JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new User_Token(userEntity.Id, userEntity.UserName, userEntity.Name, userEntity.Role)))
                , Token.Token_SECRET, null);
            // Skips adding if the same token string is already present, and the existing entry is
            // kept.
            if (!DbExtension.Tokens.Keys.Contains(token))
            {
                DbExtension.Tokens.Add(token, userEntity);
            }




            // The new token is returned as data. The client must use it for every later request.
            responData(new Result(200, "成功", token), resp);

        }


        /// <summary>
        /// 验证token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private static Result_Token ValidateToken(string token)
        {
            Result_Token result_Token = new Result_Token();
            // Map membership is checked first, so a token removed by logout, refresh or password
            // change fails with 420 even when its signature is valid.
            if (!DbExtension.Tokens.ContainsKey(token))
            {
                result_Token.resultCode = 420;
                result_Token.message = "登录已过期,请重新登录！";
                result_Token.isValidate = false;
                return result_Token;
            }
            // ValidateJwtToken returns "expired", "invalid" or "error" on failure. Any other
            // string is treated as the payload JSON.
            string validateJWT = Token.ValidateJwtToken(token, Token.Token_SECRET);

            if (validateJWT == "expired")
            {
                result_Token.resultCode = 420;
                result_Token.message = "登录已过期,请重新登录！";
                result_Token.isValidate = false;
                //Token已过期
                return result_Token;
            }
            else if (validateJWT == "invalid")
            {
                result_Token.resultCode = 419;
                result_Token.message = "登录令牌错误,请重新登录！";
                result_Token.isValidate = false;
                //Token解密失败TOKEN返回错误
                return result_Token;
            }
            else if (validateJWT == "error")
            {
                result_Token.resultCode = 419;
                result_Token.message = "系统异常";
                result_Token.isValidate = false;
                //Token解密失败TOKEN返回错误
                return result_Token;
            }
            result_Token.resultCode = 200;
            result_Token.message = "登录校验通过";

            // The payload is turned back into a User_Token, and the raw token is attached so
            // handlers can revoke it or embed it in file urls.
            User_Token user = JsonConvert.DeserializeObject<User_Token>(validateJWT);
            user.token = token;
            result_Token.data = user;


            result_Token.isValidate = true;
            return result_Token;
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        private static void BackupsWebMethod_Login(RecData data, HttpListenerResponse resp)
        {
            // Checks in order: the user exists, is not disabled, admin is not locked, and the
            // password matches. A token is issued only after all four pass.
            Result result = new Result();

            try
            {
                //判断是否登录成功 
                string userName = data.Param_Data["userName"].ToString();
                string passwordMd5 = data.Param_Data["passwordMd5"].ToString();

                // UserName lookup; FreeSql's First returns null when there is no match.
                UserEntity userEntity = UserEntity.Where(r => userName == r.UserName).First();
                if (userEntity == null)
                {
                    result.resultCode = 315;
                    result.message = "用户名不存在";
                    responData(result, resp);
                    return;
                }
                // The disabled check comes before the password check, so a disabled user is told
                // so even with a wrong password.
                if (userEntity.IsDisable)
                {
                    result.resultCode = 315;
                    result.message = "用户已禁用";
                    responData(result, resp);
                    return;
                }
                //admin的处理
                if (userEntity.UserName == "admin" && DbExtension.amdinLogin_lock)
                {
                    // Once set, the lock flag rejects every admin login, even with the right
                    // password, and only this code path reads it. The reply asks for the service
                    // to be restarted.
                    result.resultCode = 315;
                    result.message = "admin已被锁定,请重新启动服务";
                    responData(result, resp);
                    return;
                }

                if (userEntity.PassWord != passwordMd5)
                {
                    if (userEntity.UserName == "admin")
                    {
                        // Wrong admin passwords decrement a shared counter. Starting from 5, the
                        // fifth failure brings it to 0, sets the lock and reports 0 remaining.
                        // Other users have no limit.
                        DbExtension.amdinLoginCount--;
                        if (DbExtension.amdinLoginCount == 0)
                        {
                            DbExtension.amdinLogin_lock = true;
                        }
                        result.resultCode = 315;
                        result.message = "密码错误,剩余重试次数：" + DbExtension.amdinLoginCount;
                        responData(result, resp);
                        return;
                    }


                    result.resultCode = 315;
                    result.message = "密码错误";
                    responData(result, resp);
                    return;
                }
                if (userEntity.UserName == "admin")
                {
                    // A successful admin login resets the counter to 5, so only consecutive
                    // failures lead to the lock.
                    DbExtension.amdinLoginCount = 5;
                }
                string secret = Token.Token_SECRET;

                // 登陆成功 ， 生成token
                string token = Token.CreateJwtToken(
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new User_Token(userEntity.Id, userEntity.UserName, userEntity.Name, userEntity.Role)))
                    , secret, null);
                // The issued token is keyed to the entity that was just loaded. ValidateToken,
                // refresh and UserToken all rely on this entry.
                if (!DbExtension.Tokens.Keys.Contains(token))
                {
                    DbExtension.Tokens.Add(token, userEntity);
                }

                result.resultCode = 200;
                result.message = "登录成功";
                result.data = token;
                responData(result, resp);

            }
            catch (Exception ex)
            {
                // Any exception while reading parameters or issuing the token becomes a 500 reply
                // with the message logged.
                result.resultCode = 500;
                result.message = "系统异常！";
                ValtaRix.Writelog("登录系统异常！" + ex.Message);
                responData(result, resp);




            }


        }

        #region 公共方法

        /// <summary>
        /// Writes a Result as UTF-8 JSON and closes the response. It returns "" on success or the
        /// exception message, after logging it, on failure.
        /// </summary>
        public static string responData(Result content, HttpListenerResponse rsp)
        {


            try
            {
                // Disposing the output stream on leaving this block ends the body. The response
                // itself is closed below in both paths.
                using (Stream output = rsp.OutputStream)
                {
                    // The HTTP status is always 200. Success or failure is carried only by
                    // resultCode inside the JSON.
                    rsp.StatusCode = 200;
                    rsp.ContentType = "text/html;charset=UTF-8";

                    rsp.AddHeader("Content-type", "application/json");
                    rsp.ContentEncoding = Encoding.UTF8;
                    // The CORS headers allow any origin, with a preflight cache age of 86400
                    // seconds, which is one day.
                    rsp.AppendHeader("Access-Control-Allow-Origin", "*");
                    rsp.AppendHeader("Access-Control-Allow-Credentials", "true");
                    rsp.AppendHeader("Access-Control-Allow-Headers", "Authorization,Content-Type,Accept,Origin,User-Agent,DNT,Cache-Control,X-Mx-ReqToken,X-Requested-With");
                    rsp.AppendHeader("Access-Control-Max-Age", "86400");
                    // Newtonsoft serializes the whole Result, so every public property of data,
                    // such as a DataTable or an entity dictionary, reaches the client.
                    byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
                    output.Write(buffer, 0, buffer.Length);
                    output.Close();
                }

            }
            catch (Exception ex)
            {
                rsp.Close();
                ValtaRix.Writelog($"异常信息,web回调responData,{ex.Message}");
                return ex.Message;
            }
            // Reached only after a successful write. The catch path closes the response itself.
            rsp.Close();
            return "";
        }

        /// <summary>
        /// Sends a file as a download attachment. It returns "" or the exception message, as
        /// responData does.
        /// </summary>
        public static string ResponDownloadFile(string filePath, HttpListenerResponse rsp)
        {

            try
            {
                using (Stream output = rsp.OutputStream)
                {
                    // Status 202, not 200, marks a download reply.
                    rsp.StatusCode = 202;
                    FileInfo fileInfo = new FileInfo(filePath);

                    System.Text.RegularExpressions.Regex re = new Regex(@"\s+", RegexOptions.IgnoreCase);

                    // All whitespace is removed from the file name before URL encoding, so "my
                    // report.pdf" is sent as "myreport.pdf".
                    string fileName = re.Replace(fileInfo.Name, "");
                    rsp.AppendHeader("Content-Disposition", "attachment;filename=\"" + HttpUtility.UrlEncode(fileName) + "\"");
                    rsp.ContentType = FileExtensionContentTypeProvider.Mappings[Path.GetExtension(filePath)];
                    rsp.ContentEncoding = Encoding.UTF8;
                    // HttpListener needs Content-Length set before the first write to the body, so
                    // it is taken from FileInfo here.
                    rsp.ContentLength64 = fileInfo.Length;
                    rsp.AppendHeader("Access-Control-Allow-Origin", "*");
                    rsp.AppendHeader("Access-Control-Allow-Credentials", "true");
                    rsp.AppendHeader("Access-Control-Allow-Headers", "Authorization,Content-Type,Accept,Origin,User-Agent,DNT,Cache-Control,X-Mx-ReqToken,X-Requested-With");
                    rsp.AppendHeader("Access-Control-Max-Age", "86400");

                    using (System.IO.FileStream fileStream = System.IO.File.OpenRead(filePath))
                    {
                        // Copies in 4096-byte chunks and flushes at the end.
                        CopyStream(fileStream, output);
                        fileStream.Close();
                    }
                    output.Close();

                }
            }
            catch (Exception ex)
            {
                rsp.Close();
                ValtaRix.Writelog($"异常信息,web回调ResponDownloadFile,{ex.Message}");
                return ex.Message;
            }
            rsp.Close();
            return "";
        }

        /// <summary>
        /// Serves a file inline with status 200. The IsFile header marks a file body, which
        /// responData replies never carry.
        /// </summary>
        public static string responFile(string filePath, HttpListenerResponse rsp)
        {
            try
            {
                using (Stream output = rsp.OutputStream)
                {
                    rsp.StatusCode = 200;
                    FileInfo fileInfo = new FileInfo(filePath);
                    rsp.ContentType = FileExtensionContentTypeProvider.Mappings[System.IO.Path.GetExtension(filePath)];
                    rsp.ContentLength64 = fileInfo.Length;
                    rsp.ContentEncoding = Encoding.UTF8;
                    // The original file name travels URL-encoded in a custom FileName header
                    // rather than in Content-Disposition.
                    rsp.AppendHeader("FileName", HttpUtility.UrlEncode(Path.GetFileName(filePath)));
                    rsp.AppendHeader("Access-Control-Allow-Origin", "*");
                    rsp.AppendHeader("Access-Control-Allow-Credentials", "true");
                    rsp.AppendHeader("IsFile", "true");
                    rsp.AppendHeader("Access-Control-Allow-Headers", "Authorization,Content-Type,Accept,Origin,User-Agent,DNT,Cache-Control,X-Mx-ReqToken,X-Requested-With");
                    rsp.AppendHeader("Access-Control-Max-Age", "86400");

                    using (System.IO.FileStream fileStream = fileInfo.OpenRead())
                    {
                        fileStream.CopyTo(output);
                        output.Close();

                        fileStream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                rsp.Close();
                ValtaRix.Writelog($"异常信息,web回调responFile,{ex.Message}");
                return ex.Message;
            }
            rsp.Close();
            return "";
        }

        private static void CopyStream(System.IO.Stream source, System.IO.Stream destination)
        {
            // 0x1000 is 4096 bytes. The loop ends when Read returns 0 at the end of the source.
            byte[] buffer = new byte[0x1000];
            int bytesRead;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                destination.Write(buffer, 0, bytesRead);
            // Flushes so any buffered bytes reach the response before the caller closes the
            // stream.
            destination.Flush();
        }
        /// <summary>
        /// 获取MD5
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetFileMd5(string filePath)
        {
            //创建MD5实例  
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            //打开一个文件流  
            FileStream file = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            //将文件数据生成MD5值  
            byte[] factor = md5.ComputeHash(file);

            // The file stream is closed as soon as the hash is computed.
            file.Close();

            //确保字符转换的正确性  
            string result = BitConverter.ToString(factor);
            // BitConverter joins the bytes as "AB-01-…". Removing the dashes gives 32 uppercase
            // hex characters for the 16-byte MD5, for example "AB01…".
            result = result.Replace("-", "");
            return result;
        }
        /// <summary>
        /// 文件合规
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsRealImage(string path)
        {
            try
            {
                // The image is loaded only to test that it decodes, then disposed right away. Any
                // exception, such as a non-image, a missing or a locked file, returns false.
                using (System.Drawing.Image.FromFile(path))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        #endregion
    }
}
