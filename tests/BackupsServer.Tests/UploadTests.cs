/*
 * Drives uploads through HTTPUtil, the client-side helper, against the running server. It checks
 * that the bytes land in the backup folder and that FileRecord lists them newest first with their
 * sizes. It also checks that HTTPUtil returns "" or null instead of throwing when nothing is
 * listening.
 */
using MyServer.FileServer;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BackupsServer.Tests
{
    [Collection("Server")]
    public class UploadTests
    {
        [Fact]
        public void Upload_SavesFilesAndRecordsThemNewestFirst()
        {
            string name = Api.NewName();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name)).FullName;
            File.WriteAllText(Path.Combine(dir, name + "-1.txt"), "one");
            File.WriteAllText(Path.Combine(dir, name + "-2.txt"), "second");
            var fields = new Dictionary<string, object> { { "computer", "PC-" + name } };

            // Sorting the paths sends -1 before -2, which fixes the record order checked below;
            // the computer field goes along with the files.
            string reply = HTTPUtil.SendPost_Form_Data(Api.Url + "upload", fields, Directory.GetFiles(dir).OrderBy(r => r).ToArray());
            Assert.Contains("\"resultCode\":200", reply);
            fields["fileName"] = name + "-3.txt";
            // Adding fileName to the fields goes with the byte-array overload; bytes 65 and 66 are
            // saved as the text "AB".
            Assert.Contains("\"resultCode\":200", HTTPUtil.SendPost_Form_Data(Api.Url + "upload", fields, new byte[] { 65, 66 }));
            Assert.Equal("one", File.ReadAllText(Path.Combine(MainForm.CFfilePath, name + "-1.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(MainForm.CFfilePath, name + "-2.txt")));
            Assert.Equal("AB", File.ReadAllText(Path.Combine(MainForm.CFfilePath, name + "-3.txt")));
            Assert.NotNull(Api.Item(Api.Folder(Api.AdminToken()), name + "-3.txt"));

            var records = Api.Call("FileRecord", Api.AdminToken(), "pageNumber", "1", "pageSize", "3")["data"];
            // totalCount must be exactly 3, so no other test in the collection may upload files.
            Assert.Equal(3, (int)records["totalCount"]);
            Assert.Equal(new[] { "-3.txt", "-2.txt", "-1.txt" }.Select(r => name + r), records["list"].Select(r => (string)r["FileName"]));
            // Sizes are byte counts, newest first: "AB" is 2, "second" is 6, "one" is 3.
            Assert.Equal(new[] { "2", "6", "3" }, records["list"].Select(r => (string)r["FileSize"]));
            Assert.Equal("PC-" + name, (string)records["list"][0]["Computer"]);
            Assert.Equal(Path.Combine(MainForm.CFfilePath, name + "-3.txt"), (string)records["list"][0]["FilePath"]);

            // An empty file array is refused with 315.
            Assert.Contains("\"resultCode\":315", HTTPUtil.SendPost_Form_Data(Api.Url + "upload", fields, new string[0]));
        }

        [Fact]
        public void HttpUtil_JsonPostGivesReply_AllPostsFailWithoutServer()
        {
            string reply = HTTPUtil.SendPost_JSON(Api.Url + "login", "{\"userName\":\"admin\",\"passwordMd5\":\"" + Api.Md5("admin123") + "\"}");
            Assert.Contains("\"resultCode\":200", reply);

            // Nothing listens on loopback port 1: the form posts are expected to return "" and the
            // JSON post null.
            string closed = "http://127.0.0.1:1/upload";
            Assert.Equal("", HTTPUtil.SendPost_Form_Data(closed, null, new byte[] { 1 }));
            Assert.Equal("", HTTPUtil.SendPost_Form_Data(closed, null, new string[0]));
            Assert.Null(HTTPUtil.SendPost_JSON(closed, "{}"));
        }
    }
}
