/*
 * Covers the static LocalSession state and helpers in Utilities, none of which need SQLite, so
 * plain Fact attributes run everywhere. TestData gives each test its own data folder, where the
 * remembered login file is written.
 */
using FenleBex.Dto;
using FenleBex.Util;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace FenleBex.Tests
{
    public class SessionTests : TestData
    {
        [Fact]
        public void RememberedLoginIsWrittenEncryptedReadBackAndRemoved()
        {
            var user = new LoggedUser(200, "ok") { Email = "ana@fenlebex.test", Password = "Secreta123" };
            LocalSession.PersistLoginResponse(user);

            // The password is written encrypted, while the caller's user object keeps its plain
            // password.
            Assert.DoesNotContain("Secreta123", File.ReadAllText(Path.Combine(Folder, "login.json")));
            Assert.Equal("Secreta123", user.Password);
            var remembered = LocalSession.RetrieveLoginResponsePersisted();
            Assert.Equal("ana@fenlebex.test", remembered.Email);
            // The remembered copy holds the encrypted password, and Decrypt returns the original.
            Assert.Equal("Secreta123", SecurityEncodeDecode.Decrypt(remembered.Password));

            LocalSession.RemoveLoginResponsePersisted();
            // After removal there is nothing to read, and null is returned.
            Assert.Null(LocalSession.RetrieveLoginResponsePersisted());
        }

        [Fact]
        public void InvalidateSessionForgetsUserProjectImageAndMode()
        {
            LocalSession.AddCurrentUser(new LoggedUser { Email = "ana@fenlebex.test" });
            LocalSession.SetCurrentProject(new ProjectDetail { ProjectId = "p1" });
            LocalSession.SetCurrentImageDetail(new ApiImageInfoPayload("AAAA"));
            LocalSession.SetIsLocalAuthentication(true);

            LocalSession.InvalidateSession();

            Assert.Null(LocalSession.GetCurrentUser());
            Assert.Null(LocalSession.GetCurrentProject());
            Assert.Null(LocalSession.GetCurrentImageDetail());
            Assert.False(LocalSession.GetIsLocalAuthenticate());
        }

        [Fact]
        public async System.Threading.Tasks.Task OnlyUserAndAdminRolesOpenTheAdministrationMenus()
        {
            Assert.True(await Utilities.IsUserOrAdminRole(new List<string> { "ROLE_USER" }));
            // Any list holding ROLE_USER or ROLE_ADMIN passes. A guest-only list and a null list
            // do not.
            Assert.True(await Utilities.IsUserOrAdminRole(new List<string> { "ROLE_GUEST", "ROLE_ADMIN" }));
            Assert.False(await Utilities.IsUserOrAdminRole(new List<string> { "ROLE_GUEST" }));
            Assert.False(await Utilities.IsUserOrAdminRole(null));
        }

        [Fact]
        public void ChecksumSeesEditedTextButNotOrderOrBlankFields()
        {
            var fields = new List<DataItem>
            {
                new DataItem { LabelId = "nombre", LabelOrder = 1, Text = "Ana" },
                new DataItem { LabelId = "grupo", LabelOrder = 2, Text = "3B" },
                new DataItem { LabelId = "correo", LabelOrder = 3, Text = "" }
            };
            // This list swaps the order, drops LabelOrder and leaves out the blank correo field,
            // yet must give the same checksum. So the checksum ignores order, LabelOrder and blank
            // fields.
            var sameFieldsOtherOrder = new List<DataItem> { fields[1], new DataItem { LabelId = "nombre", Text = "Ana" } };
            var edited = new List<DataItem> { new DataItem { LabelId = "nombre", Text = "Ana María" }, fields[1] };

            Assert.Equal(Utilities.DataListCheckSum(fields), Utilities.DataListCheckSum(sameFieldsOtherOrder));
            Assert.NotEqual(Utilities.DataListCheckSum(fields), Utilities.DataListCheckSum(edited));
            Assert.False(Utilities.DataListFieldsAreBlank(fields));
            // Whitespace-only text and unset text both count as blank.
            Assert.True(Utilities.DataListFieldsAreBlank(new List<DataItem> { new DataItem { Text = " " }, new DataItem() }));
        }
    }
}
