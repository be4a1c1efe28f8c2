/*
 * Lists the projects the signed-in user can reach and lets the user open one or delete its local
 * copy. The list combines the API's projects (not asked after a local sign-in) with the local
 * store's projects. Showing the view, the search button, the Return key in the search box and a
 * finished removal all run LoadProjects on a pool thread and await it. LoadProjects clears the
 * list, merges through ToProjectDetail and MergeProjects, filters by text and writes the result
 * back through the Dispatcher. Opening and removing both act on the list's selected item and
 * update LocalSession and the main window.
 */
using FenleBex.Dto;
using FenleBex.Service;
using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace FenleBex.View
{
    /// <summary>
    /// Interaction logic for ProjectControlView.xaml: the projects of the API and of the local
    /// store, to open one or to remove its local data.
    /// </summary>
    public partial class ProjectControlView : UserControl
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Owner of every message box and the target of navigation; set once in the constructor.
        /// </summary>
        private MainWindow mainWindow;
        private IAPIService aPIService = new APIService();
        private IProjectService projectService = new ProjectService();

        public ProjectControlView(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        /// <summary>
        /// Can run on a thread-pool thread, so every control access goes through the Dispatcher.
        /// The API is not asked after an offline sign-in.
        /// </summary>
        private async Task LoadProjects(string searchText = null)
        {
            // The list is emptied and the progress bar shown before any query, so an earlier
            // result is not left on screen while loading. Invoke is synchronous, so this finishes
            // before the queries start.
            Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = new List<ProjectDetail>();
                pgbProjectSearch.Visibility = Visibility.Visible;
            });

            // Whatever this holds when an exception occurs is what gets shown. It is empty if the
            // API call threw, and remote-only if reading the local store threw.
            List<ProjectDetail> projects = new List<ProjectDetail>();
            try
            {
                if (!LocalSession.GetIsLocalAuthenticate())
                {
                    // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
                    // later control writes go through the Dispatcher. A null answer becomes an
                    // empty list.
                    projects = await aPIService.GetAllAvailableProjectsByUser().ConfigureAwait(false) ?? new List<ProjectDetail>();
                }
                List<ProjectDetail> localProjects = projectService.GetLocalProjects().Select(ToProjectDetail).ToList();
                // Example: remote A and B with local B and C give A (Remoto), B (Sincronizado,
                // with local labels) and C (Local).
                projects = MergeProjects(projects, localProjects);

                // A null or empty search keeps everything. Otherwise a project stays when its name
                // or description contains the text, ignoring case; "norte" keeps a project named
                // "Censo Norte".
                if (!string.IsNullOrEmpty(searchText))
                {
                    projects = projects.FindAll(x => (x.Name != null && x.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        || (x.Description != null && x.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase)));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(mainWindow, "Ocurrió un error al consultar los proyectos.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }

            // Runs after a caught error as well, so the progress bar is always hidden again.
            Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = projects;
                pgbProjectSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// A local project also listed by the API becomes one Sincronizado entry that carries the
        /// local labels; the others keep their Remoto or Local status.
        /// </summary>
        private static List<ProjectDetail> MergeProjects(List<ProjectDetail> remoteProjects, List<ProjectDetail> localProjects)
        {
            // Copies the list, so the caller's list does not grow. Matched items are the same
            // objects, so the status and labels are changed in place.
            List<ProjectDetail> projects = new List<ProjectDetail>(remoteProjects);
            foreach (ProjectDetail localProject in localProjects)
            {
                // Matching is by ProjectId equality only; names may differ.
                ProjectDetail remoteProject = projects.Find(x => x.ProjectId == localProject.ProjectId);
                if (remoteProject == null)
                {
                    projects.Add(localProject);
                }
                else
                {
                    // The remote status is overwritten, and the API's labels are replaced by the
                    // local ones.
                    remoteProject.ProjectStatus = Constants.PROJECT_STATUS_SYNC;
                    remoteProject.Labels = localProject.Labels;
                }
            }
            return projects;
        }

        private static ProjectDetail ToProjectDetail(FenleBex.Repository.Project project)
        {
            // Every store project starts as Local. MergeProjects changes it to Sincronizado when
            // the API also lists it. Null labels become an empty list, and each label's Order goes
            // to LabelOrder.
            return new ProjectDetail
            {
                ProjectId = project.ProjectId,
                Name = project.Name,
                Description = project.Description,
                Created = project.Created,
                ProjectStatus = Constants.PROJECT_STATUS_LOCAL,
                Labels = project.Labels == null ? new List<DataItem>() : project.Labels.Select(x => new DataItem
                {
                    LabelId = x.LabelId,
                    LabelOrder = x.Order,
                    LabelText = x.Text
                }).ToList()
            };
        }

        /// <summary>
        /// Reloads the list each time the view is shown, in a task so the window does not freeze.
        /// </summary>
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the view becomes visible; hiding it does nothing. Task.Run
            // unwraps the async lambda, so the await waits for the whole load.
            if ((bool)e.NewValue)
            {
                await Task.Run(() => LoadProjects(null)).ConfigureAwait(true);
            }
        }

        private async void cmdSearchProject_Click(object sender, RoutedEventArgs e)
        {
            // The text is read here on the UI thread, because LoadProjects runs on a pool thread
            // where the control can't be read.
            string searchText = txtSearchProject.Text;
            await Task.Run(() => LoadProjects(searchText)).ConfigureAwait(true);
        }

        private async void txtSearchProject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key searches; other keys leave the list as it is.
            if (e.Key == Key.Return)
            {
                string searchText = txtSearchProject.Text;
                await Task.Run(() => LoadProjects(searchText)).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Makes the selected project the session's current one and goes to its records.
        /// </summary>
        private void cmdOpenProject_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected.
            ProjectDetail project = lstProjects.SelectedItem as ProjectDetail;
            if (project == null)
            {
                MessageBox.Show(mainWindow, "Selecciona un proyecto para continuar", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The session's current project is set before the main window's name and view change.
            LocalSession.SetCurrentProject(project);
            mainWindow.SetCurrentProjectName(project.Name);
            mainWindow.SetGalleryView();
        }

        /// <summary>
        /// Removes the local data of a Local or Sincronizado project once the user types its name
        /// in the confirmation dialog. Closing the dialog without accepting does nothing.
        /// </summary>
        private async void cmdRemoveLocalData_Click(object sender, RoutedEventArgs e)
        {
            ProjectDetail project = lstProjects.SelectedItem as ProjectDetail;
            if (project == null)
            {
                MessageBox.Show(mainWindow, "Selecciona un proyecto para continuar", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only Local and Sincronizado projects have data in the store; a project known only
            // from the API gets a warning.
            if (project.ProjectStatus != Constants.PROJECT_STATUS_LOCAL && project.ProjectStatus != Constants.PROJECT_STATUS_SYNC)
            {
                MessageBox.Show(mainWindow, "El proyecto seleccionado no tiene datos locales", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CustomInputDialog dialog = new CustomInputDialog(project, Window.GetWindow(this));
            // ShowDialog gives a nullable bool, so both false and null count as cancelled.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The typed name must equal the project name exactly, including case and spaces.
            if (dialog.ResponseText != project.Name)
            {
                MessageBox.Show(mainWindow, "El nombre ingresado no coincide con el nombre del proyecto", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                projectService.RemoveLocalProject(project.ProjectId);
                ProjectDetail currentProject = LocalSession.GetCurrentProject();
                // If the removed project was the session's current one, the session and the shown
                // name are cleared, so the main window stops naming it.
                if (currentProject != null && currentProject.ProjectId == project.ProjectId)
                {
                    LocalSession.SetCurrentProject(null);
                    mainWindow.SetCurrentProjectName("");
                }
                MessageBox.Show(mainWindow, "Los datos locales del proyecto se eliminaron satisfactoriamente", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(mainWindow, "Ocurrió un error al eliminar los datos locales del proyecto.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The list is reloaded after a failure as well, so it shows whatever the store now
            // holds.
            string searchText = txtSearchProject.Text;
            await Task.Run(() => LoadProjects(searchText)).ConfigureAwait(true);
        }
    }
}
