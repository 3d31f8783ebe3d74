/*
 * Serves HTTP on one background thread and handles requests one at a time. Each request is read
 * into RecData. The path "upload", with its slashes trimmed, saves the posted files into
 * MainForm.CFfilePath and records them through MyWebServer. Every other path goes to
 * MyWebServer.BackupsWebMethod. Start opens the listener and starts the loop, and Stop closes the
 * listener, which ends the loop.
 */
using BackupsServer.Utils;
using BackupsServer.WebServer;
using BackupsServer.WebServer.Entity;
using FileServer;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BackupsServer.FileServer
{
    /// <summary>
    /// HTTP服务,在后台线程逐个处理请求
    /// </summary>
    public class HttpServer
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// 监听地址
        /// </summary>
        public string Prefix { get; }

        public HttpServer(string prefix)
        {
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        public void Start()
        {
            listener.Start();
            // IsBackground lets the process exit while this thread is still blocked in GetContext.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Stop has closed the listener, and returning here ends
                    // the thread.
                    return;
                }
                try
                {
                    RecData data = new RecData(context.Request);
                    // Trimming slashes makes /upload and /upload/ both match.
                    if (context.Request.Url.AbsolutePath.Trim('/') == "upload")
                    {
                        Upload(data, context.Response);
                    }
                    else
                    {
                        MyWebServer.BackupsWebMethod(context.Request.Url.AbsolutePath, data, context.Response);
                    }
                }
                catch (Exception ex)
                {
                    ValtaRix.Writelog("请求处理异常," + ex.Message);
                    // A failed request is logged and its connection dropped without a response,
                    // and the loop continues with the next request.
                    context.Response.Abort();
                }
            }
        }

        /// <summary>
        /// 文件上传,保存到备份文件夹并记录;字段 fileName 有值时用它作文件名
        /// </summary>
        private static void Upload(RecData data, HttpListenerResponse resp)
        {
            if (data.File_Data.Count == 0)
            {
                MyWebServer.responData(new Result(315, "没有上传文件", null), resp);
                return;
            }
            // A missing computer field reads as null from the Hashtable and is stored as an empty
            // string.
            string computer = ValtaRix.FormatToString(data.Param_Data["computer"]);
            foreach (var file in data.File_Data)
            {
                // When a fileName field is present, every file in the request gets that name.
                // Path.GetFileName keeps only the last path segment, so "a/b.txt" is saved as
                // b.txt directly in the backup folder.
                string fileName = Path.GetFileName(data.Param_Data["fileName"] != null ? ValtaRix.FormatToString(data.Param_Data["fileName"]) : file.Key);
                string filePath = Path.Combine(MainForm.CFfilePath, fileName);
                // WriteAllBytes replaces any existing file of the same name.
                File.WriteAllBytes(filePath, file.Value);
                MyWebServer.FileRecordAdd(computer, fileName, file.Value.Length.ToString(), filePath);
            }
            MyWebServer.responData(new Result(200, "上传成功", null), resp);
        }
    }
}
