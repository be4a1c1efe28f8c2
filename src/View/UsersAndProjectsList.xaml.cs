/*
 * A WPF user control that lists the current user's projects, lists each project's guests by email,
 * and shows a selected guest's four privilege flags as checkboxes. Becoming visible clears the
 * project list and reloads it from the API service, and selecting a project fills the users list
 * from that project's Guests. Pressing Return in the search box queries the API and fills a popup
 * with matching emails. Choosing one adds that guest to the selected project unless a guest with
 * the same email is already there, then selects the last entry of the users list. Each lookup
 * relies on a list box holding its items in the same order as the list it was filled from.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FenleBex.Dto;
using FenleBex.Service;
using FenleBex.ViewModel;

namespace FenleBex.View
{
    public partial class UsersAndProjectsList : UserControl
    {
        public static UsersAndProjectsList Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Created when the class is first used; the public constructor still allows other
        /// instances, each with its own state.
        /// </summary>
        private static readonly UsersAndProjectsList _instance = new UsersAndProjectsList();

        private IAPIService APIService = new APIService();
        private ProjectControlView projectControlView;
        private MainWindow mainWindow;
        /// <summary>
        /// Index i here matches item i of ProjectsListBox; stays null until the first load
        /// completes.
        /// </summary>
        private List<ProjectDetail> projects;
        /// <summary>
        /// Holds the latest search result; popupItems indexes match its Guests list.
        /// </summary>
        private SearchResult searchResult;
        private Dictionary<string, List<Guest>> guestsPerProject;

        public UsersAndProjectsList()
        {
            InitializeComponent();
            guestsPerProject = new Dictionary<string, List<Guest>>();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the control becomes visible; clearing first matters because
            // the load only appends names.
            if ((bool)e.NewValue)
            {
                ProjectsListBox.Items.Clear();
                // Not awaited, so the list fills whenever the request finishes.
                LoadProjectsForUser();
            }
        }

        public async System.Threading.Tasks.Task LoadProjectsForUser()
        {
            projects = await APIService.GetAllAvailableProjectsByUser();
            projects.ForEach(x => ProjectsListBox.Items.Add(x.Name));
        }

        private void OnProjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedProject = ProjectsListBox.SelectedIndex;
            if (selectedProject == -1) return;

            // The index is valid for projects because LoadProjectsForUser adds the names to
            // ProjectsListBox in the same order as the projects list.
            ProjectDetail detail = projects[selectedProject];

            // Clearing the users list leaves no guest selected, so the privilege checkboxes are
            // hidden.
            this.PrivilegesListBox.Visibility = Visibility.Hidden;
            UsersListBox.Items.Clear();
            detail.Guests.ForEach(x => UsersListBox.Items.Add(x.Email));
        }

        private void OnItemResultSelected(object sender, SelectionChangedEventArgs e)
        {
            // The popup closes on any selection change, including one that clears the selection.
            popOptions.IsOpen = false;
            int selectedItem = popupItems.SelectedIndex;
            if (selectedItem == -1) return;
            if (ProjectsListBox.SelectedIndex == -1) return;

            Guest selectedGuest = searchResult.Guests[selectedItem];

            ProjectDetail project = getSelectedProject();

            bool guestIsOnList = false;

            // Guests are matched by Email only; with guests a@x and b@x, choosing b@x leaves the
            // count at two.
            project.Guests.ForEach(x =>
            {
                if (x.Email == selectedGuest.Email) guestIsOnList = true;
            });

            if (guestIsOnList == false)
            {
                project.Guests.Add(selectedGuest);
            }

            refreshUserListForProject(project, true);
        }

        private void refreshUserListForProject(ProjectDetail project, bool selectLastItemAdded = false)
        {
            PrivilegesListBox.Visibility = Visibility.Hidden;
            UsersListBox.Items.Clear();
            project.Guests.ForEach(x => UsersListBox.Items.Add(x.Email));

            if (selectLastItemAdded)
            {
                // After an append this is the new guest; with three guests the index is 2.
                int newItemIndex = UsersListBox.Items.Count - 1;
                UsersListBox.SelectedItem = UsersListBox.Items.GetItemAt(newItemIndex);
            }
            return;
        }

        private void OnUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProjectsListBox.SelectedIndex == -1) return;
            ProjectDetail project = getSelectedProject();

            int SelectedItem = UsersListBox.SelectedIndex;
            // Guards against a users list index that has no matching guest in project.Guests.
            if (SelectedItem >= project.Guests.Count) return;
            if (SelectedItem == -1) return;

            PrivilegesListBox.Visibility = Visibility.Visible;

            Guest guest = project.Guests[SelectedItem];
            // All four boxes are reset before the true flags are set, so no box keeps a value from
            // the previously selected guest.
            CheckCanEdit.IsChecked = false;
            CheckCanDelete.IsChecked = false;
            CheckCanCreate.IsChecked = false;
            CheckCanUpdate.IsChecked = false;

            if (guest.Edit) CheckCanEdit.IsChecked = true;
            if (guest.Delete) CheckCanDelete.IsChecked = true;
            if (guest.Create) CheckCanCreate.IsChecked = true;
            if (guest.Update) CheckCanUpdate.IsChecked = true;

        }

        /// <summary>
        /// A project must be selected; with SelectedIndex at -1 the list lookup throws, so callers
        /// check it first.
        /// </summary>
        private ProjectDetail getSelectedProject()
        {
            int selectedProject = ProjectsListBox.SelectedIndex;
            return projects[selectedProject];
        }

        private void OnAddUserPressed(object sender, RoutedEventArgs e)
        {
        }

        public void SetUserControlParent(ProjectControlView parentView)
        {
            this.projectControlView = parentView;
        }

        public void setMainWindow(MainWindow parentWindow)
        {
            this.mainWindow = parentWindow;
        }

        public void OnSearchText_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Return key starts a search; other keys pass through.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                string text = TxtUser.Text;
                Console.WriteLine(text);
                // Not awaited, so the popup opens when the request finishes.
                SearchForUser(text);
            }
        }

        public async System.Threading.Tasks.Task SearchForUser(string userName)
        {
            searchResult = await APIService.SearchForUser(userName);

            // A null result leaves the popup closed and its old items in place.
            if (searchResult != null)
            {
                popOptions.IsOpen = true;
                popupItems.Items.Clear();
                // Popup item i matches searchResult.Guests[i], which OnItemResultSelected uses to
                // pick the guest.
                searchResult.Guests.ForEach(x => popupItems.Items.Add(x.Email));
            }
        }

    }
}
