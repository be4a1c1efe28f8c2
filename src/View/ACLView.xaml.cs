/*
 * Lets the user attach user and guest accounts to projects through the API service. Projects load
 * when the control becomes visible or a project search runs, and selecting one fills its
 * administrator and guest lists. A user search merges users and guests into one list of display
 * rows, and assigning turns the row's label back into a role before posting the request. The
 * projects and searchUsers lists are the exact sources of their list boxes, so selected indices
 * map straight into them, and the selectedProject and selectedUserInfo fields hold whatever the
 * two getters last resolved.
 */
using log4net;
using log4net.Core;
using Microsoft.Win32;
using NPOI.Util;
using Newtonsoft.Json;
using FenleBex.Dto;
using FenleBex.Repository;
using FenleBex.Service;
using FenleBex.Util;
using FenleBex.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace FenleBex.View
{
    /// <summary>
    /// Lógica de interacción para ACLView.xaml
    /// </summary>
    public partial class ACLView : UserControl
    {
       

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        MainWindow mainWindow;
        List<ProjectDetail> projects;

        IAPIService aPIService = new APIService();
        List<UserInfo> searchUsers;
        SearchResult searchResult;
        private ProjectDetail selectedProject;
        private UserInfo selectedUserInfo;
        public ACLView(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        /// <summary>
        /// Clears the result list and shows the progress bar, then awaits the search and rebuilds
        /// searchUsers with users first and guests after. That order matters because
        /// getSelectedAccount indexes this list by the list box's selected index. Role codes become
        /// display labels here; for example ROLE_ADMIN turns into "Super administrador", and
        /// GetAccountType maps it back to ROLE_ADMIN. If the result is null, the list box keeps the
        /// empty list and only the progress bar is hidden.
        /// </summary>
        async Task SearchForUser(string userName)
        {
            Dispatcher.Invoke(() =>
            {
                lstSearchUsers.ItemsSource = new List<UserInfo>();
                pgbUsersSearch.Visibility = Visibility.Visible;
            });
            searchResult = await aPIService.SearchForUser(userName).ConfigureAwait(true);
            // Reset even when the search returns nothing, so an old selection cannot index stale
            // results.
            searchUsers = new List<UserInfo>();
            Dispatcher.Invoke(() =>
            {
                if (searchResult!=null)
                {
                    if (searchResult.Users != null && searchResult.Users.Count > 0)
                    {
                        searchUsers.AddRange(searchResult.Users);
                        // Rewrites AccountType on the returned objects themselves; a type other
                        // than ROLE_USER or ROLE_ADMIN keeps its raw value and later maps to
                        // ROLE_GUEST.
                        searchUsers.ForEach(item => { 
                            if(item.AccountType.Equals("ROLE_USER", StringComparison.InvariantCultureIgnoreCase))
                            {
                                item.AccountType = "Administrador";
                            }
                            else if (item.AccountType.Equals("ROLE_ADMIN", StringComparison.InvariantCultureIgnoreCase))
                            {
                                item.AccountType = "Super administrador";
                            }
                            item.AccountStatus = "Mis proyectos";
                        });
                    }
                    if (searchResult.Guests!=null && searchResult.Guests.Count>0)
                    {
                        searchResult.Guests.ForEach(item =>
                        {
                            // Guests are wrapped in UserInfo so both kinds share one list and one
                            // selection path; "Captura" falls through to ROLE_GUEST in
                            // GetAccountType.
                            UserInfo guest = new UserInfo();
                            guest.Email = item.Email;
                            guest.AccountType = "Captura";
                            if (item.AccessAllowedType.Equals("FOR_ALL", StringComparison.InvariantCultureIgnoreCase))
                            {
                                guest.AccountStatus = "Mis proyectos y otros";
                            }else if (item.AccessAllowedType.Equals("FOR_OWNER", StringComparison.InvariantCultureIgnoreCase))
                            {
                                guest.AccountStatus = "Mis proyectos";
                            }
                            searchUsers.Add(guest);
                        });
                    }
                    lstSearchUsers.ItemsSource = searchUsers;
                }
                pgbUsersSearch.Visibility = Visibility.Hidden;
            });


        }

        /// <summary>
        /// Assumes lstProjects is bound to the current projects list, so the selected index
        /// addresses the same item; -1 (no selection) yields null. The result is also cached in
        /// selectedProject for cmdAssignUserToProject_Click.
        /// </summary>
        private ProjectDetail getSelectedProject()
        {
            var selectedIndex = lstProjects.SelectedIndex;
            if (selectedIndex == -1)
            { 
                selectedProject = null;
            }
            else
            {
                selectedProject = projects[selectedIndex];
            }
            return selectedProject;
        }

        /// <summary>
        /// Same index mapping as getSelectedProject, but against searchUsers; also caches the
        /// result in selectedUserInfo.
        /// </summary>
        private UserInfo getSelectedAccount()
        {
            int selectedIndex = lstSearchUsers.SelectedIndex;
            if (selectedIndex == -1)
            {
                selectedUserInfo = null;
            }
            else
            {
                selectedUserInfo = searchUsers[selectedIndex];
            }
            return selectedUserInfo;
        }
        /// <summary>
        /// Fetches every project available to the user and, when searchText is given, keeps those
        /// whose name, description or creation date text contains it, ignoring case. For example, a
        /// search for "2023" matches any project whose Created value prints with that year.
        /// </summary>
        public async Task LoadProjects(string searchText=null)
        {
            Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = new List<ProjectDetail>();
                pgbProjectSearch.Visibility = Visibility.Visible;
            });
            // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
            // following control updates go through Dispatcher.Invoke.
            projects = await aPIService.GetAllAvailableProjectsByUser().ConfigureAwait(false);
            if (!string.IsNullOrEmpty(searchText) && projects != null)
            {
                projects = projects.FindAll(x =>
                    (x.Name != null && StringExtensions.Contains(x.Name, searchText, StringComparison.OrdinalIgnoreCase))
                    || (x.Description != null && StringExtensions.Contains(x.Description, searchText, StringComparison.OrdinalIgnoreCase))
                    || (x.Created.HasValue && StringExtensions.Contains(x.Created.ToString(), searchText, StringComparison.OrdinalIgnoreCase)));
            }
            Dispatcher.Invoke(() =>
            {
                // Assigning an empty list first makes the control rebind even if the new value is
                // the same instance; a null projects leaves the list box with no source.
                lstProjects.ItemsSource = new List<ProjectDetail>();
                lstProjects.ItemsSource = projects;
                pgbProjectSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Called from a Task.Run worker, so control access is marshalled; the list is emptied
        /// first so a null project or null Users shows nothing.
        /// </summary>
        void LoadUsers(ProjectDetail selectedProject)
        {
            Dispatcher.Invoke(() =>
            {
                lstUsers.ItemsSource = new List<UserInfo>();
                if (selectedProject!=null)
                {
                    if (selectedProject.Users != null)
                    {
                        lstUsers.ItemsSource = selectedProject.Users;
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern as LoadUsers, for the project's guest accounts.
        /// </summary>
        void LoadGuests(ProjectDetail selectedProject) {
            Dispatcher.Invoke(() =>
             {
                 lstGuests.ItemsSource = new List<Guest>();
                 if (selectedProject!=null)
                 {
                     if (selectedProject.Guests!=null)
                     {
                         lstGuests.ItemsSource = selectedProject.Guests;
                     }
                 }
             });
        }

        /// <summary>
        /// Skips work until projects have loaded, since getSelectedProject indexes that list. The
        /// label update runs on the calling UI thread, and guests load before users.
        /// </summary>
        private async Task ShowDetailsFromProject() {
            if (projects==null)
            {
                return;
            }
            ProjectDetail project = getSelectedProject();
            SetSelectedProjectToLabelsTitle(project);
            await Task.Run(()=> LoadGuests(project)).ConfigureAwait(true);
            await Task.Run(() => LoadUsers(project)).ConfigureAwait(true);
        }

        /// <summary>
        /// With no project, the titles show without a name; otherwise the project name goes on a
        /// second line.
        /// </summary>
        private void SetSelectedProjectToLabelsTitle(ProjectDetail p)
        {
            string suffixTitleU = "Usuarios de captura relacionados al proyecto";
            string suffixTitleA = "Administradores relacionados al proyecto";
            if (p == null)
            {
                lblUsersTitle.Text = suffixTitleU;
                lblAdminsTitle.Text = suffixTitleA;
            }
            else
            {
                lblUsersTitle.Text = suffixTitleU + " \n" + p.Name;
                lblAdminsTitle.Text = suffixTitleA + " \n" + p.Name;
            }
        }

        /// <summary>
        /// Reverses the display labels set in SearchForUser: "Super administrador" becomes
        /// ROLE_ADMIN, "Administrador" becomes ROLE_USER, and anything else, including guests'
        /// "Captura", becomes ROLE_GUEST.
        /// </summary>
        private string GetAccountType(UserInfo selectedUserInfo)
        {
            string accountType;
            if (selectedUserInfo.AccountType != null && selectedUserInfo.AccountType.Equals("Super administrador", StringComparison.InvariantCultureIgnoreCase))
            {
                accountType = AllRoles.ROLE_ADMIN.ToString();
            }
            else if (selectedUserInfo.AccountType != null && selectedUserInfo.AccountType.Equals("Administrador", StringComparison.InvariantCultureIgnoreCase))
            {
                accountType = AllRoles.ROLE_USER.ToString();
            }
            else
            {
                accountType = AllRoles.ROLE_GUEST.ToString();
            }
            return accountType;
        }
        /// <summary>
        /// Reloads the project list every time the control becomes visible, with no filter; hiding
        /// the control does nothing.
        /// </summary>
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if ((bool)e.NewValue == true)
            {
                await Task.Run(() => LoadProjects()).ConfigureAwait(true);
            } 
        }

        private async void OnProjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await ShowDetailsFromProject().ConfigureAwait(true);
        }

        /// <summary>
        /// Ignores selection changes before any search has built searchUsers; otherwise refreshes
        /// the cached selectedUserInfo.
        /// </summary>
        private void lstSearchUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (searchUsers == null)
            {
                return;
            }
            getSelectedAccount();
        }

        private void cmdAddUserOrGuest_Click(object sender, RoutedEventArgs e)
        {
            UserAccountDialog uad = new UserAccountDialog();
            uad.Owner = mainWindow;
            uad.ShowDialog();
        }

        /// <summary>
        /// Checks for a project first and then an account, warning and stopping at the first one
        /// missing. Both getters also refresh selectedProject and selectedUserInfo, which the else
        /// branch then reads. After the user confirms, the API call runs; on success the selected
        /// project's details are reloaded so the new assignment appears. Any exception from the
        /// call or the refresh is logged and shown as an error.
        /// </summary>
        private async void cmdAssignUserToProject_Click(object sender, RoutedEventArgs e)
        {
            string projectId;
            string userEmail;
            string accountType;
            if (getSelectedProject()==null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(mainWindow, "Selecciona un proyecto para asignar una cuenta de usuario", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else if (getSelectedAccount()==null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(mainWindow, "Selecciona una cuenta de usuario para asignar un proyecto", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                projectId = selectedProject.ProjectId;
                userEmail = selectedUserInfo.Email;
                accountType = GetAccountType(selectedUserInfo);
            }
            ProjectAssignUser pau = new ProjectAssignUser();
            pau.ProjectId = projectId;
            pau.UserAccount = userEmail;
            pau.AccountType = accountType;
            try
            {
                string message = "Se asignará el usuario " + userEmail + " al proyecto " + selectedProject.Name + " ¿Continuar con asignación?";
                
                if (Xceed.Wpf.Toolkit.MessageBox.Show(mainWindow, message, "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question)==MessageBoxResult.Yes)
                {
                    pau = await aPIService.AssignUserToProject(pau).ConfigureAwait(true);
                    Xceed.Wpf.Toolkit.MessageBox.Show(mainWindow, "Asignación satisfactoria", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
                    await ShowDetailsFromProject().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                Xceed.Wpf.Toolkit.MessageBox.Show(mainWindow, ex.Message, "Advertencia", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        private async void cmdSearchUsers_Click(object sender, RoutedEventArgs e)
        {
            await SearchForUser(TxtUser.Text).ConfigureAwait(true);
        }

        /// <summary>
        /// Only the Enter key starts a search, so typing alone sends no requests.
        /// </summary>
        private async void TxtUser_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            await SearchForUser(TxtUser.Text).ConfigureAwait(true);
        }

        /// <summary>
        /// Enter applies the project filter; see LoadProjects for the fields it matches.
        /// </summary>
        private async void txtSearchProject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
        }

        private async void cmdSearchProject_Click(object sender, RoutedEventArgs e)
        {
            await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
        }
    }
}
