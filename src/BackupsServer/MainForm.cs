/*
 * Starts the backup service when the window loads and stops it when the window closes. Load reads
 * the backup folder, data file, admin password and listen prefix from appSettings. It then creates
 * the folder, opens the data through DbExtension.Init, starts HttpServer and shows the prefix and
 * folder in the labels.
 */
using BackupsServer.FileServer;
using BackupsServer.Utils;
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace BackupsServer
{
    /// <summary>
    /// 主窗口,启动备份服务
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// 备份文件夹的完整路径,结尾没有分隔符
        /// </summary>
        public static string CFfilePath;

        private HttpServer httpServer;
        private readonly Label lblPrefix = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly Label lblFolder = new Label { Dock = DockStyle.Top, AutoSize = true };

        public MainForm()
        {
            Text = "备份服务";
            Width = 520;
            Height = 160;
            Controls.Add(lblFolder);
            Controls.Add(lblPrefix);
            Load += MainForm_Load;
            FormClosed += MainForm_FormClosed;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // TrimEnd removes a trailing separator from the setting, and a missing setting makes
            // GetFullPath throw.
            CFfilePath = Path.GetFullPath(ConfigurationManager.AppSettings["CFfilePath"]).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(CFfilePath);
            // Init runs before the server starts, so the data is open before any request arrives.
            DbExtension.Init(Path.GetFullPath(ConfigurationManager.AppSettings["DataFile"]), ConfigurationManager.AppSettings["AdminPassword"]);
            httpServer = new HttpServer(ConfigurationManager.AppSettings["Prefix"]);
            httpServer.Start();
            lblPrefix.Text = "监听地址:" + httpServer.Prefix;
            lblFolder.Text = "备份文件夹:" + CFfilePath;
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // httpServer is still null if Load threw before creating it.
            httpServer?.Stop();
        }
    }
}
