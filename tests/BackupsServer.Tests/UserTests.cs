/*
 * Covers admin-side user management over the API: adding, reading, editing, disabling, enabling
 * and deleting a user, refusing a user name that is already taken, protecting the admin account,
 * and paging the user list. Users are created through Api.AddUser and checked by reading them back
 * with UsersId or the users list.
 */
using Newtonsoft.Json;
using System.Linq;
using Xunit;

namespace BackupsServer.Tests
{
    [Collection("Server")]
    public class UserTests
    {
        [Fact]
        public void Users_AddEditDisableEnableDelete()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            string id = Api.AddUser(admin, name, 2);
            Assert.Equal(name, (string)Api.Call("UsersId", admin, "Id", id)["data"]["Name"]);
            // The password is left out of both the UsersId reply and the users list.
            Assert.Null(Api.Call("UsersId", admin, "Id", id)["data"]["PassWord"]);
            Assert.Null(Api.User(admin, name)["PassWord"]);

            // The edit form carries isResetting false and no PassWord, and changes the display
            // name and role.
            var edit = new { UserName = name, Name = "新名字", Role = 1, isResetting = false };
            Assert.Equal(200, (int)Api.Call("UsersSave", admin, "Id", id, "ruleForm", JsonConvert.SerializeObject(edit))["resultCode"]);
            Assert.Equal("新名字", (string)Api.Call("UsersId", admin, "Id", id)["data"]["Name"]);

            Api.Call("UsersForbid", admin, "Id", id);
            Assert.True((bool)Api.Call("UsersId", admin, "Id", id)["data"]["IsDisable"]);
            Api.Call("UserSolve", admin, "Id", id);
            Assert.False((bool)Api.Call("UsersId", admin, "Id", id)["data"]["IsDisable"]);

            // Ids takes a JSON array. Afterwards, UsersId for the deleted Id gives 315.
            Assert.Equal(200, (int)Api.Call("UsersDelete", admin, "Ids", JsonConvert.SerializeObject(new[] { id }))["resultCode"]);
            Assert.Equal(315, (int)Api.Call("UsersId", admin, "Id", id)["resultCode"]);
        }

        [Fact]
        public void Users_TakenNameRefusedOnAddAndEdit_AdminKept()
        {
            string admin = Api.AdminToken();
            string name = Api.NewName();
            string id = Api.AddUser(admin, Api.NewName(), 2);
            Api.AddUser(admin, name, 2);
            // Reusing a taken user name is refused with 315, whether adding (empty Id) or renaming
            // an existing user.
            var add = Api.Call("UsersSave", admin, "Id", "", "ruleForm", JsonConvert.SerializeObject(new { UserName = name, Name = "x", Role = 2, PassWord = "x" }));
            Assert.Equal(315, (int)add["resultCode"]);
            var edit = Api.Call("UsersSave", admin, "Id", id, "ruleForm", JsonConvert.SerializeObject(new { UserName = name, Name = "x", Role = 2, isResetting = false }));
            Assert.Equal(315, (int)edit["resultCode"]);

            string adminId = (string)Api.User(admin, "admin")["Id"];
            Assert.Equal(315, (int)Api.Call("UsersForbid", admin, "Id", adminId)["resultCode"]);
            // A delete batch that includes admin is refused as a whole: the other user in the
            // batch still answers 200 below.
            Assert.Equal(315, (int)Api.Call("UsersDelete", admin, "Ids", JsonConvert.SerializeObject(new[] { adminId, id }))["resultCode"]);
            Assert.NotNull(Api.User(admin, "admin"));
            Assert.Equal(200, (int)Api.Call("UsersId", admin, "Id", id)["resultCode"]);
        }

        [Fact]
        public void Users_Paging()
        {
            string admin = Api.AdminToken();
            Api.AddUser(admin, Api.NewName(), 2);
            Api.AddUser(admin, Api.NewName(), 2);
            var all = Api.Call("users", admin, "pageNumber", "1", "pageSize", "1000")["data"]["list"];
            var page = Api.Call("users", admin, "pageNumber", "2", "pageSize", "2")["data"];
            Assert.Equal(all.Count(), (int)page["totalCount"]);
            // Page 2 with size 2 skips (2 − 1) × 2 = 2 rows, so it should hold entries 2 and 3 of
            // the full list, in the same order.
            Assert.Equal(new[] { all[2]["Id"], all[3]["Id"] }, page["list"].Select(r => r["Id"]));
        }
    }
}
