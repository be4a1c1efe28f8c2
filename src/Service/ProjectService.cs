/*
 * Reads and deletes projects in the local Entity Framework store. Each method opens its own
 * context and disposes it before returning, so anything a caller reads from the results must be
 * loaded while the context is still open. Listing eager-loads labels for that reason. Deletion
 * loads the project's whole graph, deletes the photo files from disk, removes the dependent rows
 * and then the project, and commits them all with one save.
 */
using FenleBex.Repository;
using FenleBex.Util;
using log4net;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FenleBex.Service
{
    /// <summary>
    /// The local store's projects; each call uses its own LocalDBContext.
    /// </summary>
    public class ProjectService : IProjectService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Project GetProjectByProjectId(string projectId)
        {
            using (var context = new LocalDBContext())
            {
                // Labels and other collections are not loaded here; null when no project has this
                // id.
                return context.Projects.FirstOrDefault(pr => pr.ProjectId == projectId);
            }
        }

        public List<Project> GetLocalProjects()
        {
            using (var context = new LocalDBContext())
            {
                // Include loads Labels before the context closes, so callers can read them
                // afterwards.
                return context.Projects.Include(pr => pr.Labels).OrderBy(pr => pr.Name).ToList();
            }
        }

        /// <summary>
        /// Deletes the project with its labels, cards, photo rows and files, configurations and
        /// user links. An unknown project id does nothing.
        /// </summary>
        public void RemoveLocalProject(string projectId)
        {
            using (var context = new LocalDBContext())
            {
                // Every collection the removal touches is loaded up front, including each card's
                // storage rows, so that the removals below see them.
                var project = context.Projects.Include(pr => pr.Labels).Include(pr => pr.Configurations).Include(pr => pr.Users)
                    .Include(pr => pr.DataCards.Select(dc => dc.ObjectStorages)).FirstOrDefault(pr => pr.ProjectId == projectId);
                if (project == null)
                {
                    return;
                }
                // Copied to a list so the loop and RemoveRange do not enumerate collections that
                // the removals change.
                var storages = project.DataCards.SelectMany(dc => dc.ObjectStorages).ToList();
                // Rows with no file name have nothing on disk, and a file already gone is skipped
                // rather than treated as an error.
                foreach (var storage in storages.Where(os => os.FileName != null))
                {
                    string path = Path.Combine(SecurityEncodeDecode.GetPhotoDirectory(), storage.FileName);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                context.ObjectStorages.RemoveRange(storages);
                context.DataCards.RemoveRange(project.DataCards.ToList());
                context.Labels.RemoveRange(project.Labels.ToList());
                context.Configurations.RemoveRange(project.Configurations.ToList());
                // Clearing Users drops the project's links to users; it does not remove the users
                // themselves.
                project.Users.Clear();
                context.Projects.Remove(project);
                // One SaveChanges commits every removal together. The photo files were deleted
                // before this call, so they are gone even if the save throws.
                context.SaveChanges();
                log.Debug("Proyecto local eliminado: " + projectId);
            }
        }
    }
}
