/*
 * Exercises the folder endpoints of the running server. Each test creates directories straight
 * under the backup folder with Api.MakeDir, then lists, grants and fetches them over HTTP, either
 * as the admin or as a freshly added user. Every test works in its own top-level folder named by
 * Api.NewName, so tests sharing the one server don't see each other's files. Listings are reached
 * by passing Api.Folder the chain of folder IDs from the root down. File entries carry a
 * "file=..." url, which Fetch turns into a query string for the GetImage, GetFile and DownloadFile
 * endpoints.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BackupsServer.Tests
{
    /// <summary>
    /// Tagging the class with the "Server" collection makes it share the single ServerFixture with
    /// the other server tests, so they run one after another against one server instance.
    /// </summary>
    [Collection("Server")]
    public class FolderTests
    {
        [Fact]
        public void Browse_TreeAndFolderListing()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            Api.MakeDir(name, "a");
            // "_back" exists on disk, but the tree check below expects only "a" and the listing
            // expects only "a" and x.txt, so both answers are required to leave this folder out.
            Api.MakeDir(name, "_back");
            // Called with only the test's name, MakeDir returns the test folder itself, so x.txt
            // sits beside "a"; its five characters give the size of 5 checked below.
            File.WriteAllText(Path.Combine(Api.MakeDir(name), "x.txt"), "hello");

            // folderlist answers with a root node whose items are the top-level folders; the test
            // picks its own folder by label, and that node's value is the ID that Api.Folder
            // takes.
            var tree = Api.Call("folderlist", admin)["data"][0]["items"].First(r => (string)r["label"] == name);
            Assert.Equal(new[] { "a" }, tree["items"].Select(r => (string)r["label"]));

            var list = Api.Folder(admin, (string)tree["value"]);
            // The names are sorted before comparing, so the test does not depend on the order the
            // server lists entries in.
            Assert.Equal(new[] { "a", "x.txt" }, list.Select(r => (string)r["name"]).OrderBy(r => r));
            var file = Api.Item(list, "x.txt");
            Assert.Equal(5, (long)file["size"]);
            Assert.False((bool)file["isImg"]);
            // The url field must keep the "file=" prefix, because Fetch strips exactly that many
            // characters.
            Assert.StartsWith("file=", (string)file["url"]);
            Assert.True((bool)Api.Item(list, "a")["isDir"]);
        }

        [Fact]
        public void Permissions_FolderAuthsAndUpdate()
        {
            string admin = Api.AdminToken();
            string userName = Api.NewName();
            string userId = Api.AddUser(admin, userName, 2);
            string name = Api.NewName();
            Api.MakeDir(name, "sub");
            // Folder IDs are taken from the admin's root listing; the permission endpoints take
            // these IDs, not paths.
            string folderId = (string)Api.Item(Api.Folder(admin), name)["id"];

            // pageSize 1000 keeps the new user on the first page, even with the users that other
            // tests have added to the shared server.
            var auths = Api.Call("folderauths", admin, "folderId", folderId, "pageNumber", "1", "pageSize", "1000")["data"]["list"];
            Assert.Equal(0, (int)auths.First(r => (string)r["Id"] == userId)["FolderAuth"]);
            var update = Api.Call("FolderAuthUpdata", admin, "UserId", userId, "FolderId", folderId, "FolderAuth", "1", "IsInherit", "true");
            Assert.Equal(200, (int)update["resultCode"]);

            // The subfolder's ID comes from listing inside the granted folder; the grant was made
            // with IsInherit true, so 1 is expected here without a separate grant on "sub".
            string subId = (string)Api.Item(Api.Folder(admin, folderId), "sub")["id"];
            auths = Api.Call("folderauths", admin, "folderId", subId, "pageNumber", "1", "pageSize", "1000")["data"]["list"];
            Assert.Equal(1, (int)auths.First(r => (string)r["Id"] == userId)["FolderAuth"]);
        }

        [Fact]
        public void Permissions_NonAdminSeesOnlyGranted_InheritGrantsSubfolders()
        {
            string admin = Api.AdminToken();
            string userName = Api.NewName();
            string userId = Api.AddUser(admin, userName, 2);
            string user = Api.Login(userName, "pw");
            string granted = Api.NewName();
            string other = Api.NewName();
            Api.MakeDir(granted, "sub");
            Api.MakeDir(other);
            var root = Api.Folder(admin);
            string grantedId = (string)Api.Item(root, granted)["id"];

            // With IsInherit false, the user should see the granted folder at the root but nothing
            // inside it, as the next two asserts check.
            Api.Call("FolderAuthUpdata", admin, "UserId", userId, "FolderId", grantedId, "FolderAuth", "1", "IsInherit", "false");
            Assert.Equal(new[] { granted }, Api.Folder(user).Select(r => (string)r["name"]));
            Assert.Empty(Api.Folder(user, grantedId));
            // The dirIds JSON array is built by hand to ask for a folder that was never granted;
            // the test expects code 315.
            var refused = Api.Call("folder", user, "dirIds", "[\"" + Api.Item(root, other)["id"] + "\"]");
            Assert.Equal(315, (int)refused["resultCode"]);

            // Repeating the same grant with IsInherit true should make "sub" visible as the only
            // entry.
            Api.Call("FolderAuthUpdata", admin, "UserId", userId, "FolderId", grantedId, "FolderAuth", "1", "IsInherit", "true");
            Assert.Equal("sub", (string)Api.Folder(user, grantedId).Single()["name"]);

            // An empty folderId gives an empty list with totalCount 0, not an error.
            var empty = Api.Call("folderauths", admin, "folderId", "", "pageNumber", "1", "pageSize", "10")["data"];
            Assert.Empty(empty["list"]);
            Assert.Equal(0, (int)empty["totalCount"]);
        }

        /// <summary>
        /// Strips the "file=" prefix and URL-encodes the rest, so characters in the value survive
        /// the rebuilt query string. Unlike Api.Send, this uses GET and adds no token header.
        /// </summary>
        private static HttpResponseMessage Fetch(string method, string url)
        {
            return Api.Client.GetAsync(Api.Url + method + "?file=" + WebUtility.UrlEncode(url.Substring("file=".Length))).Result;
        }

        [Fact]
        public void FetchFiles_ImageFileAndDownload()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            string dir = Api.MakeDir(name);
            // A 4×4 bitmap saved as PNG gives a real image file whose bytes can be compared
            // exactly with what GetImage returns.
            new Bitmap(4, 4).Save(Path.Combine(dir, "pic.png"), ImageFormat.Png);
            File.WriteAllText(Path.Combine(dir, "doc.txt"), "document");
            var list = Api.Folder(admin, (string)Api.Item(Api.Folder(admin), name)["id"]);

            var image = Fetch("GetImage", (string)Api.Item(list, "pic.png")["url"]);
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "pic.png")), image.Content.ReadAsByteArrayAsync().Result);
            var file = Fetch("GetFile", (string)Api.Item(list, "doc.txt")["url"]);
            Assert.Equal("document", file.Content.ReadAsStringAsync().Result);
            var download = Fetch("DownloadFile", (string)Api.Item(list, "doc.txt")["url"]);
            // The test expects DownloadFile to answer 202 Accepted rather than 200, while still
            // sending the file body.
            Assert.Equal(HttpStatusCode.Accepted, download.StatusCode);
            Assert.Equal("document", download.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void FetchFiles_ImageMarked_AudioAttached_MissingAndStaleTokenRefused()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            string dir = Api.MakeDir(name);
            new Bitmap(4, 4).Save(Path.Combine(dir, "pic.png"), ImageFormat.Png);
            File.WriteAllBytes(Path.Combine(dir, "song.mp3"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(dir, "doc.txt"), "document");
            // gone.txt is present when the folder is listed and deleted later, so its url is stale
            // by the time it is fetched.
            File.WriteAllText(Path.Combine(dir, "gone.txt"), "gone");
            var list = Api.Folder(admin, (string)Api.Item(Api.Folder(admin), name)["id"]);
            Assert.True((bool)Api.Item(list, "pic.png")["isImg"]);
            Assert.False((bool)Api.Item(list, "song.mp3")["isImg"]);

            // song.mp3 is held open by a reader while it is fetched, so the test passes only if
            // GetFile can still read a file that another handle has open.
            using (new FileStream(Path.Combine(dir, "song.mp3"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var song = Fetch("GetFile", (string)Api.Item(list, "song.mp3")["url"]);
                Assert.Equal("attachment", song.Content.Headers.ContentDisposition.DispositionType);
                Assert.Equal(new byte[] { 1, 2, 3 }, song.Content.ReadAsByteArrayAsync().Result);
            }
            // Taken together: GetFile marks the mp3 as an attachment but sets no
            // Content-Disposition for a text file, while DownloadFile always gives "attachment".
            Assert.Null(Fetch("GetFile", (string)Api.Item(list, "doc.txt")["url"]).Content.Headers.ContentDisposition);
            Assert.Equal("attachment", Fetch("DownloadFile", (string)Api.Item(list, "doc.txt")["url"]).Content.Headers.ContentDisposition.DispositionType);

            File.Delete(Path.Combine(dir, "gone.txt"));
            var missing = Fetch("GetFile", (string)Api.Item(list, "gone.txt")["url"]).Content.ReadAsStringAsync().Result;
            Assert.Contains("\"resultCode\":315", missing);

            // Fetch sends no token header, so the 420 expected after this logout can come only
            // from what the earlier-listed url carries.
            Api.Call("logout", admin);
            var stale = Fetch("GetImage", (string)Api.Item(list, "pic.png")["url"]).Content.ReadAsStringAsync().Result;
            Assert.Contains("\"resultCode\":420", stale);
        }
    }
}
