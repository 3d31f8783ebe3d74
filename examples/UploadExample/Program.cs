/*
 * Logs in with an MD5 hash of the password, posts every file named after the third argument to the
 * upload address, posts the first file again as raw bytes, and then shows a grid of file names and
 * progress values. The arguments are the service address, user name, password and at least one
 * file. One field dictionary is shared by all uploads, so the fileName entry added after the loop
 * only affects the byte upload.
 */
using MyServer.FileServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace UploadExample
{
    /// <summary>
    /// 示例:登录,上传命令行上的文件,在表格里显示上传进度
    /// 用法:UploadExample.exe 服务地址 用户名 密码 文件...
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string url = args[0];
            // This is the lowercase hex MD5 of the UTF-8 password, 32 characters, which is the
            // same form DbExtension.Init stores for admin.
            string passwordMd5 = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(args[2])).Select(b => b.ToString("x2")));
            Console.WriteLine("登录:" + HTTPUtil.SendPost_JSON(url + "login", "{\"userName\":\"" + args[1] + "\",\"passwordMd5\":\"" + passwordMd5 + "\"}"));

            Dictionary<string, object> fields = new Dictionary<string, object> { { "computer", Environment.MachineName } };
            List<UploadItem> items = new List<UploadItem>();
            // With only three arguments this loop runs zero times and args[3] below throws
            // IndexOutOfRangeException.
            foreach (string file in args.Skip(3))
            {
                string reply = HTTPUtil.SendPost_Form_Data(url + "upload", fields, new[] { file });
                Console.WriteLine("上传 " + file + ":" + reply);
                // This is a plain text check of the reply. Progress is "100" only when the reply
                // contains "resultCode":200 written without spaces, and "0" otherwise.
                items.Add(new UploadItem { fileName = Path.GetFileName(file), UploadProgress = reply.Contains("\"resultCode\":200") ? "100" : "0" });
            }
            // The server's Upload names each file from a non-null fileName field instead of the
            // part's own name. This upload is therefore saved as bytes-<name> beside the first
            // upload rather than over it.
            fields["fileName"] = "bytes-" + Path.GetFileName(args[3]);
            Console.WriteLine("按字节上传 " + args[3] + ":" + HTTPUtil.SendPost_Form_Data(url + "upload", fields, File.ReadAllBytes(args[3])));

            // AutoGenerateColumns is false, so only the two columns declared below appear, each
            // bound to an UploadItem member through its DataPropertyName.
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false };
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "fileName", HeaderText = "文件", Width = 200 });
            grid.Columns.Add(new WDataGridViewColumn_Progress { DataPropertyName = "UploadProgress", HeaderText = "进度", Width = 200 });
            grid.DataSource = items;
            Form form = new Form { Text = "上传示例", Width = 480, Height = 240 };
            form.Controls.Add(grid);
            Application.Run(form);
        }
    }
}
