/*
 * Runs the online service calls end to end against a CloudServer loaded from data.json, with a new
 * server for each test on a loopback port the OS hands out. The constructor points the ApiUrl and
 * CaptureUrl settings at that server before any call is made, and Dispose stops it and clears the
 * static LocalSession. Most tests first sign in through SignIn, which stores the user in
 * LocalSession so later calls run as that user. They then read, change and re-read records,
 * accounts or invitations, and check the replies, status codes and error messages.
 */
using FenleBex.Dto;
using FenleBex.HandleException;
using FenleBex.Properties;
using FenleBex.Service;
using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace FenleBex.Tests
{
    /// <summary>
    /// The cloud calls against the replacement servers, started for each test on a free loopback
    /// port from the data file that ships beside them.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// School and Company are project ids held in the data file.
        /// </summary>
        private const string School = "8f3c2a10-5b6e-4d7a-9c41-2e7f0b9a1d01";
        private const string Company = "2d4e6f80-1a3b-4c5d-8e7f-9a0b1c2d3e02";
        /// <summary>
        /// Card is a prefix: a record id is formed by appending a digit, as in Card + "3".
        /// </summary>
        private const string Card = "5f1d6c2e-0a41-4b8e-9d3a-71c2e8f40a0";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own server
        /// with freshly loaded data.
        /// </summary>
        private readonly CloudServer.CloudServer server;
        private readonly IAPIService api = new APIService();
        /// <summary>
        /// Field initializers run before the constructor body, so the port is already chosen when
        /// Start and the two URLs use it.
        /// </summary>
        private readonly int port = FreePort();

        public CloudTests()
        {
            server = new CloudServer.CloudServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            server.Start(port);
            Settings.Default["ApiUrl"] = "http://127.0.0.1:" + port + "/api";
            Settings.Default["CaptureUrl"] = "http://127.0.0.1:" + port + "/capture";
        }

        public void Dispose()
        {
            server.Dispose();
            // LocalSession is static, so the signed-in user would otherwise leak into the next
            // test.
            LocalSession.InvalidateSession();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped right after
            // reading that port so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Asserting 200 before storing the user makes a failed sign-in fail the test here, rather
        /// than in the calls that need the session.
        /// </summary>
        private async Task SignIn(string email, string password)
        {
            LoggedUser user = await api.SignInAsync(email, password);
            Assert.Equal(200, user.HttpCode);
            LocalSession.AddCurrentUser(user);
        }

        [Fact]
        public async Task SignInGivesATokenAndRefusesAWrongPasswordOrEmptyFields()
        {
            var user = await api.SignInAsync("usuario@fenlebex.test", "Usuario123");
            Assert.Equal(200, user.HttpCode);
            // The returned token carries its "Bearer " scheme prefix, and the typed password is
            // kept on the user object.
            Assert.StartsWith("Bearer ", user.BearerToken);
            Assert.Equal("Usuario123", user.Password);

            var wrong = await api.SignInAsync("usuario@fenlebex.test", "otra");
            Assert.Equal(401, wrong.HttpCode);
            Assert.Equal("Usuario o contraseña incorrectos", wrong.Message);
            Assert.Null(wrong.BearerToken);

            // An empty password gives -1 and a message, which sets it apart from the 401 a wrong
            // password gets from the server.
            var empty = await api.SignInAsync("usuario@fenlebex.test", "");
            Assert.Equal(-1, empty.HttpCode);
            Assert.Equal("Usuario y contraseña requeridos", empty.Message);
        }

        [Fact]
        public async Task WithNoServerSignInHandsTheTypedCredentialsToTheOfflineCheck()
        {
            // Once the server is stopped, the request cannot connect. The reply is -2 and still
            // carries the typed email and password, so an offline check can use them.
            server.Dispose();

            var offline = await api.SignInAsync("usuario@fenlebex.test", "Usuario123");
            Assert.Equal(-2, offline.HttpCode);
            Assert.Equal("usuario@fenlebex.test", offline.Email);
            Assert.Equal("Usuario123", offline.Password);
            // Empty fields are refused before anything is sent.
            Assert.Equal(-1, (await api.SignInAsync("", "Usuario123")).HttpCode);
        }

        [Fact]
        public async Task AvailableProjectsAndRolesFollowTheSignedInUser()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            var projects = await api.GetAllAvailableProjectsByUser();
            // Projects come back in data order, School then Company, all marked remote. The first
            // project holds four labels.
            Assert.Equal(new[] { School, Company }, projects.Select(p => p.ProjectId));
            Assert.All(projects, p => Assert.Equal(Constants.PROJECT_STATUS_REMOTE, p.ProjectStatus));
            Assert.Equal(4, projects[0].Labels.Count);
            Assert.True(await Utilities.IsUserOrAdminRole(await api.GetRolesByUser()));

            // Signing in again replaces the current user. The capture account sees only School and
            // has neither the user nor the admin role.
            await SignIn("captura@fenlebex.test", "Captura123");
            Assert.Equal(School, (await api.GetAllAvailableProjectsByUser()).Single().ProjectId);
            Assert.False(await Utilities.IsUserOrAdminRole(await api.GetRolesByUser()));
        }

        [Fact]
        public async Task RecordQueryFiltersAndPages()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            var filter = new FilterResource { ProjectId = School, TraceStatus = new List<string> { "NEW", "UPDATED" } };

            // The NEW/UPDATED filter matches 3 records. With pages of 2 that gives 2 pages, and
            // the second page holds just the third record, card 5.
            var second = await api.GetDataCardsByFilterAsync(filter, new LocalSearch(), 2, 2);
            Assert.Equal(3, second.TotalRecords);
            Assert.Equal(2, second.TotalPages);
            // TotalRecordsInProject counts all 7 records of the project, whatever the filter.
            Assert.Equal(7, second.TotalRecordsInProject);
            Assert.Equal(Card + "5", second.DataCards.Single().DataCardId);

            filter = new FilterResource { ProjectId = School, SearchText = "a", LabelId = "grupo" };
            // Text, label, photo and reviewed conditions combine, and here only cards 1 and 2 meet
            // all of them.
            var withImage = await api.GetDataCardsByFilterAsync(filter, new LocalSearch { WithImage = true, Reviewed = true }, 1, 50);
            Assert.Equal(new[] { Card + "1", Card + "2" }, withImage.DataCards.Select(dc => dc.DataCardId));
        }

        [Fact]
        public async Task RecordIsReadEditedUploadedAndReadBack()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            var card = await api.GetDataCardByIdAsync(School, Card + "3");
            // The change detection of the detail page agrees with the server's checksum.
            Assert.Equal(card.Checksum, Utilities.DataListCheckSum(card.Data));

            card.Data.First(item => item.LabelId == "grupo").Text = "4° C";
            // The record's image list is replaced with one primary image whose base64 content is
            // "AQID".
            card.Images = new List<ApiImageInfoPayload> { new ApiImageInfoPayload("AQID") { CardType = Constants.PRIMARY_IMAGE, FileName = "c3.jpg" } };
            await api.UploadDataCardAsync(card);

            var stored = await api.GetDataCardByIdAsync(School, Card + "3");
            Assert.Equal("4° C", stored.Data.First(item => item.LabelId == "grupo").Text);
            Assert.Equal("AQID", stored.Images.Single().FileBase64);
            // After the upload the server marks the record UPDATED and stores a checksum different
            // from the one that was read.
            Assert.Equal(Constants.TRACE_STATUS_UPDATED, stored.TraceStatus);
            Assert.NotEqual(card.Checksum, stored.Checksum);
            // An unknown record id yields null rather than an exception.
            Assert.Null(await api.GetDataCardByIdAsync(School, "no-existe"));
        }

        [Fact]
        public async Task MarkingForPrintingChangesTheStatusAndAnUnknownCardThrows()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            var marks = new TraceStatusListResource();
            marks.DataCards.Add(new TraceStatusResource { ProjectId = School, DataCardId = Card + "3", TraceStatus = Constants.TRACE_STATUS_READY_TO_PRINT });
            await api.ChangeDataCardStatus(marks);
            Assert.Equal(Constants.TRACE_STATUS_READY_TO_PRINT, (await api.GetDataCardByIdAsync(School, Card + "3")).TraceStatus);

            marks.DataCards.Add(new TraceStatusResource { ProjectId = School, DataCardId = "no-existe", TraceStatus = Constants.TRACE_STATUS_READY_TO_PRINT });
            // The batch still holds card 3, yet one unknown id makes the whole call throw an
            // ApiUserException with code 404.
            var error = await Assert.ThrowsAsync<ApiUserException>(() => api.ChangeDataCardStatus(marks));
            Assert.Equal(404, error.HttpCode);
        }

        [Fact]
        public async Task ReviewFavoriteAndPhotoDeletionAreStored()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            await api.SetReviewDataCardAsync(School, Card + "3", true);
            await api.SetFavoriteDataCardAsync(School, Card + "3", true);
            await api.SetFavoriteDataCardAsync(School, Card + "2", false);
            // Deleting the photo of card 1 empties its image list, as the last assert checks.
            await api.DeleteDataCardImageAsync(School, Card + "1");

            var card = await api.GetDataCardByIdAsync(School, Card + "3");
            Assert.True(card.Reviewed);
            Assert.True(card.Favorite);
            Assert.False((await api.GetDataCardByIdAsync(School, Card + "2")).Favorite);
            Assert.Empty((await api.GetDataCardByIdAsync(School, Card + "1")).Images);
        }

        [Fact]
        public async Task AccountsAreSearchedAndAssignedOnce()
        {
            await SignIn("admin@fenlebex.test", "Admin123");
            // The uppercase query "EXTERNO" finds no user account, only one guest whose access
            // type is FOR_ALL.
            var found = await api.SearchForUser("EXTERNO");
            Assert.Empty(found.Users);
            Assert.Equal("FOR_ALL", found.Guests.Single().AccessAllowedType);

            var assignment = new ProjectAssignUser { ProjectId = Company, UserAccount = "externo@fenlebex.test", AccountType = AllRoles.ROLE_GUEST.ToString() };
            await api.AssignUserToProject(assignment);
            var company = (await api.GetAllAvailableProjectsByUser()).Single(p => p.ProjectId == Company);
            Assert.Equal("externo@fenlebex.test", company.Guests.Single().Email);

            // Repeating the same assignment throws with code 409 and the server's message, instead
            // of adding a second guest.
            var error = await Assert.ThrowsAsync<ApiUserException>(() => api.AssignUserToProject(assignment));
            Assert.Equal(409, error.HttpCode);
            Assert.Equal("La cuenta ya está asignada al proyecto", error.Message);
        }

        [Fact]
        public async Task CreatedAccountCanSignInAndIsNotCreatedTwice()
        {
            await SignIn("admin@fenlebex.test", "Admin123");
            var created = await api.CreateAccountAsync("nueva@fenlebex.test", AllRoles.ROLE_GUEST, "FOR_ALL");
            Assert.True(created.Success);
            Assert.Equal("FOR_ALL", (await api.SearchForUser("nueva")).Guests.Single().AccessAllowedType);
            // The plain password returned by CreateAccountAsync lets the new account sign in right
            // away.
            Assert.Equal(200, (await api.SignInAsync("nueva@fenlebex.test", created.PlainPassword)).HttpCode);

            // A second creation with the same email fails even with a different role. It reports
            // Success false and a message instead of throwing.
            var again = await api.CreateAccountAsync("nueva@fenlebex.test", AllRoles.ROLE_USER, null);
            Assert.False(again.Success);
            Assert.Equal("La cuenta ya existe", again.Message);
        }

        [Fact]
        public async Task InvitationsAreSentAndTheirStatusesRead()
        {
            await SignIn("usuario@fenlebex.test", "Usuario123");
            var capture = new CaptureService();
            var invitations = new SelfCaptureList();
            invitations.DataCards.Add(new SelfCapture { ProjectId = School, DataCardId = Card + "4", Email = "diego@alumnos.fenlebex.test", TypeInvite = "EMAIL" });
            // "sin-correo" is not a valid email, so that invitation comes back with the error
            // status while the first is sent. Statuses follow the order of the request.
            invitations.DataCards.Add(new SelfCapture { ProjectId = School, DataCardId = Card + "6", Email = "sin-correo", TypeInvite = "EMAIL" });

            var sent = await capture.CreateInvitationAsync(invitations);
            Assert.Equal(new[] { Constants.SELF_CAPTURE_SENT, Constants.SELF_CAPTURE_ERROR }, sent.DataCards.Select(dc => dc.Status));

            var asked = new SelfCaptureStatusList();
            foreach (var id in new[] { "1", "4" })
            {
                asked.DataCards.Add(new SelfCapture { ProjectId = School, DataCardId = Card + id });
            }
            // Only card 4 was invited, so asking about cards 1 and 4 returns card 4 alone, as
            // sent.
            var statuses = await capture.GetStatusFromDataCards(asked);
            Assert.Equal(Card + "4", statuses.DataCards.Single().DataCardId);
            Assert.Equal(Constants.SELF_CAPTURE_SENT, statuses.DataCards.Single().Status);
            // The capture calls leave the signed-in user and its 200 code in LocalSession.
            Assert.Equal(200, LocalSession.GetCurrentUser().HttpCode);
        }
    }
}
