/*
 * Checks the local SQLite store through LocalDBContext and the project, card and user services.
 * TestData points the data folder at a new empty folder for each test, and LocalStoreFact skips
 * these tests where the SQLite interop cannot load. Most tests build the same fixture with
 * AddProject: rows written directly through the context, then two cards saved through
 * DataCardService, one of them with a photo file on disk. Each test then searches, updates or
 * removes that data and checks the rows and files left behind.
 */
using FenleBex.Dto;
using FenleBex.Repository;
using FenleBex.Service;
using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace FenleBex.Tests
{
    public class LocalStoreTests : TestData
    {
        private static int UserVersion(LocalDBContext context)
        {
            return context.Database.SqlQuery<int>("PRAGMA user_version").First();
        }

        /// <summary>
        /// A local project with two labels and two cards, one of them with a photo on disk.
        /// </summary>
        private Project AddProject()
        {
            // The project, its labels, the user link and the configuration are saved in one
            // SaveChanges. The cards come after, through the service, which takes the reloaded
            // project.
            using (var context = new LocalDBContext())
            {
                var user = context.Users.Add(new User { Email = "ana@fenlebex.test", Password = "x" });
                var project = new Project { ProjectId = "local-1", Name = "Escuela", Enabled = true };
                project.Labels.Add(new Label { LabelId = "nombre", Text = "Nombre", Order = 1, Enabled = true });
                project.Labels.Add(new Label { LabelId = "grupo", Text = "Grupo", Order = 2, Enabled = true });
                project.Users.Add(user);
                project.Configurations.Add(new Configuration { Name = "impresora", TypeConfig = "PRINT", Text = "A4", Enabled = true, Project = project });
                context.Projects.Add(project);
                context.SaveChanges();
            }
            var project1 = new ProjectService().GetProjectByProjectId("local-1");
            var service = new DataCardService();
            service.SaveDataCard(Card("c1", "Ana López", "3B"), project1, new ObjectStorage { FileName = "c1.jpg", FileType = Constants.PRIMARY_IMAGE, FileSize = 3 }).Wait();
            service.SaveDataCard(Card("c2", "Luis Pérez", "3A"), project1, null).Wait();
            // The bytes 1, 2, 3 encode to "AQID" in base64, which the update test reads back.
            File.WriteAllBytes(Path.Combine(SecurityEncodeDecode.GetPhotoDirectory(), "c1.jpg"), new byte[] { 1, 2, 3 });
            return project1;
        }

        private static DataCard Card(string id, string name, string group)
        {
            var fields = new List<DataItem> { new DataItem { LabelId = "nombre", Text = name }, new DataItem { LabelId = "grupo", Text = group } };
            // Data holds the serialized field list and Checksum is computed from the same list, so
            // a fresh card looks unedited.
            return new DataCard { CardId = id, Data = Utilities.SerializeList(fields), Checksum = Utilities.DataListCheckSum(fields), Created = DateTime.Now };
        }

        [LocalStoreFact]
        public void FirstContextCreatesTheSchemaAndANewerScriptRunsOnce()
        {
            using (var context = new LocalDBContext())
            {
                Assert.Empty(context.Projects.ToList());
                // The first context creates the tables but leaves the version at 0.
                Assert.Equal(0, UserVersion(context));

                // A later start finds the tables and applies v1 once.
                context.Database.Initialize(force: true);
                Assert.Equal(1, UserVersion(context));
                // A second forced initialization keeps the version at 1, so the v1 script is not
                // run again.
                context.Database.Initialize(force: true);
                Assert.Equal(1, UserVersion(context));
            }
            // The database file appears in the test's folder, which shows the DataFolder setting
            // steers the store's location.
            Assert.True(File.Exists(Path.Combine(Folder, "FenleBex.db")));
        }

        [LocalStoreFact]
        public void OfflineSignInAcceptsTheSavedPasswordEveryTimeAndRefusesAWrongOne()
        {
            var userService = new UserService();
            userService.Save("ana@fenlebex.test", "Secreta123");

            Assert.True(userService.UserExists("ana@fenlebex.test", "Secreta123"));
            // Checking twice shows that one successful check leaves the saved password usable.
            Assert.True(userService.UserExists("ana@fenlebex.test", "Secreta123"));
            Assert.False(userService.UserExists("ana@fenlebex.test", "otra"));
            Assert.False(userService.UserExists("luis@fenlebex.test", "Secreta123"));
        }

        [LocalStoreFact]
        public async Task LocalCardIsSavedWithItsPhotoRowAndAnUpdateReplacesThePhoto()
        {
            AddProject();
            var service = new DataCardService();

            var card = await service.GetDataCardFromId("c1");
            Assert.Equal("local-1", card.Project.ProjectId);
            Assert.Equal("c1.jpg", card.ObjectStorages.Single().FileName);
            Assert.Equal("Ana López", Utilities.DeserializeDataItemList(card.Data)[0].Text);
            Assert.Equal("AQID", new SecurityEncodeDecode().GetBase64Photo("c1.jpg", true));

            card.Data = Utilities.SerializeList(new List<DataItem> { new DataItem { LabelId = "nombre", Text = "Ana M. López" } });
            await service.UpdateDataCard(card, new ObjectStorage { FileName = "c1-new.jpg", FileType = Constants.PRIMARY_IMAGE });

            var updated = await service.GetDataCardFromId("c1");
            Assert.Equal("c1-new.jpg", updated.ObjectStorages.Single().FileName);
            // Data is a serialized string, so the edited text is checked with Contains.
            Assert.Contains("Ana M. López", updated.Data);
        }

        [LocalStoreFact]
        public async Task LocalSearchFiltersByTextFieldAndPhoto()
        {
            AddProject();
            var service = new DataCardService();
            Func<LocalSearch, Task<string>> ids = async search => string.Join(",", (await service.SearchDataCards("local-1", search)).Select(dc => dc.CardId));

            Assert.Equal("c1,c2", await ids(new LocalSearch()));
            // The lowercase "pérez" still matches "Luis Pérez", so the text match ignores case at
            // least for this letter.
            Assert.Equal("c2", await ids(new LocalSearch { SearchText = "pérez" }));
            Assert.Equal("c1,c2", await ids(new LocalSearch { SearchText = "3" }));
            Assert.Equal("", await ids(new LocalSearch { SearchText = "3", LabelId = "nombre" }));
            Assert.Equal("c1", await ids(new LocalSearch { WithImage = true }));
            // WithoutImage excludes c1, so the text "3" leaves only c2.
            Assert.Equal("c2", await ids(new LocalSearch { WithoutImage = true, SearchText = "3" }));
        }

        [LocalStoreFact]
        public void RemovingALocalProjectTakesItsLabelsCardsPhotosAndConfigurations()
        {
            AddProject();
            var projectService = new ProjectService();
            // Label texts are sorted before comparing, so the assert does not depend on the order
            // they are stored in.
            Assert.Equal(new[] { "Grupo", "Nombre" }, projectService.GetLocalProjects().Single().Labels.Select(lb => lb.Text).OrderBy(t => t));

            projectService.RemoveLocalProject("local-1");

            Assert.Empty(projectService.GetLocalProjects());
            Assert.False(File.Exists(Path.Combine(SecurityEncodeDecode.GetPhotoDirectory(), "c1.jpg")));
            using (var context = new LocalDBContext())
            {
                Assert.Empty(context.Labels.ToList());
                Assert.Empty(context.DataCards.ToList());
                Assert.Empty(context.ObjectStorages.ToList());
                Assert.Empty(context.Configurations.ToList());
                // The user-to-project link rows are gone, while the user row itself stays, as the
                // next assert shows.
                Assert.Equal(0, context.Database.SqlQuery<int>("SELECT COUNT(*) FROM UserProject").First());
                Assert.Single(context.Users.ToList());
            }
        }
    }
}
