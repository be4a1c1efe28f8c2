/*
 * Lets the user pick a project, search its data cards and open an invitation dialog for the rows
 * chosen. Each time the control becomes visible, the project list is fetched from the API service
 * off the UI thread and shown. Choosing a project clears the result frame and fills the
 * label-field combo from that project's labels. A data card search turns the text box and combo
 * into a LocalSearch and shows a new DataCardListPage in the frame. Marking reads rows from that
 * page, so a search must have run since the last change of project.
 */
using Microsoft.Win32;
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
    /// Interaction logic for SendInvitationView.xaml
    /// </summary>
    public partial class SendInvitationView : UserControl
    {
        /// <summary>
        /// Owner window for the warning box and the invitation dialog.
        /// </summary>
        private MainWindow mainWindow;
        private IAPIService aPIService = new APIService();

        /// <summary>
        /// Holds the list fetched and filtered by LoadProjects. The same list is bound to
        /// lstProjects, so a list index maps straight to an entry here.
        /// </summary>
        private List<ProjectDetail> projects;
        private ProjectDetail selectedProject;
        /// <summary>
        /// Result page now in MainFrame. It is null until the first search and again after each
        /// change of project, which is what cmdMarkDataCards_Click checks.
        /// </summary>
        private DataCardListPage dataCardListPage;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SendInvitationView(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }


        /// <summary>
        /// Both the search button and Enter in the data card box end here: the filter is read from
        /// the inputs and the result page is replaced.
        /// </summary>
        public async Task SearchDataCard()
        {
            LocalSearch localSearch = LoadLocalSearch();
            await SetDataCardListPage(localSearch).ConfigureAwait(true);

        }

        private async Task SetDataCardListPage(LocalSearch localSearch)
        {
            // The page from NewInstance becomes both the frame content and the field, so marking
            // reads rows from the page on screen.
            dataCardListPage = DataCardListPage.NewInstance;
            MainFrame.Content = dataCardListPage;
            // This view passes no trace-status filter (null). selectedProject may be null if no
            // project is picked.
            await dataCardListPage.ShowList(this, CURRENT_VIEW.SEND_INVITATION, localSearch, selectedProject, null, false, false).ConfigureAwait(true);

        }

        private LocalSearch LoadLocalSearch()
        {
            var localSearch = new LocalSearch();

            // An empty box becomes null rather than an empty string, so no text filter is sent.
            var searchText = string.IsNullOrEmpty(txtSearchDataCard.Text) ? null : txtSearchDataCard.Text;
            string labelId = null;

            if (cmbLabelFields.SelectedItem != null)
            {
                var item = (KeyValuePair<string, string>)cmbLabelFields.SelectedItem;
                // The first combo entry has an empty key for all fields, which maps to a null
                // LabelId. Picking a label instead passes that label's LabelId.
                labelId = string.IsNullOrEmpty(item.Key) ? null : item.Key;
            }

            localSearch.SearchText = searchText;
            localSearch.LabelId = labelId;

            return localSearch;
        }

        #region ProjectMethods
        private async Task SetLabelTitleProject(ProjectDetail projectDetail)
        {
            // A change of project drops the previous project's result page, so its rows are never
            // marked for another project or for none.
            dataCardListPage = null;
            MainFrame.Content = null;
            if (projectDetail != null)
            {
                // Removes the back entry, so the frame cannot navigate back to the cleared page.
                MainFrame.NavigationService.RemoveBackEntry();
                lblProjectTitleSelected.Content = "Proyecto seleccionado " + projectDetail.Name;
            }
            else
            {
                MainFrame.NavigationService.RemoveBackEntry();
                lblProjectTitleSelected.Content = "Seleccionar proyecto para continuar";
            }
            // Completes at once; all of the method's work is synchronous.
            await Task.FromResult((object)null).ConfigureAwait(true);
        }

        private async Task SetComboLabelFields(ProjectDetail projectDetail)
        {
            if (projectDetail != null)
            {
                List<DataItem> items = projectDetail.Labels;
                if (items != null)
                {
                    // The combo is rebuilt only when the project has a label list; with null
                    // Labels it keeps its earlier entries.
                    cmbLabelFields.Items.Clear();

                    cmbLabelFields.Items.Add(new KeyValuePair<string, string>(string.Empty, "Todos los campos"));

                    // The sort puts fields in the project's LabelOrder; OrderBy is stable, so
                    // equal orders keep their list order.
                    items = items.OrderBy(x => x.LabelOrder).ToList();

                    items.ForEach(item =>
                    {
                        cmbLabelFields.Items.Add(new KeyValuePair<string, string>(item.LabelId, item.LabelText));
                    });
                    // Each change of project resets the filter to all fields.
                    cmbLabelFields.SelectedIndex = 0;
                }
            }
            await Task.FromResult((object)null).ConfigureAwait(true);
        }

        private ProjectDetail getSelectedProject()
        {
            // SelectedIndex is -1 when nothing is selected; otherwise it indexes projects, the
            // list bound to lstProjects.
            var index = lstProjects.SelectedIndex;

            if (index == -1)
            {
                selectedProject = null;
            }
            else
            {
                selectedProject = projects[index];
            }
            return selectedProject;
        }
        #endregion


        #region ProjectData

        /// <summary>
        /// Every UI change here goes through Dispatcher.Invoke, because the method may run on a
        /// pool thread or continue on one.
        /// </summary>
        private async Task LoadProjects(string searchText = null)
        {
            //Se actualiza para indicar que se esta consultando la lista
            this.Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = new List<ProjectDetail>();
                pgbProjectSearch.Visibility = Visibility.Visible;
            });

            // ConfigureAwait(false) lets the rest run off the UI thread, so the second UI update
            // is dispatched as well.
            projects = await aPIService.GetAllAvailableProjectsByUser().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(searchText) && projects != null)
            {
                // The filter runs locally over the full fetched list, ignoring case. For example,
                // "obra" matches a project named "Obra Norte". A null field never matches.
                projects = projects.FindAll(x =>
                                           (x.Name == null ? false : x.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                            (x.Description == null ? false : x.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                            (x.Created == null ? false : x.Created.ToString().Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        );
            }

            this.Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = new List<ProjectDetail>();
                lstProjects.ItemsSource = projects;
                pgbProjectSearch.Visibility = Visibility.Hidden;
            });
        }
        #endregion


        #region FormsEvents
        /// <summary>
        /// Only the change to visible loads projects. Task.Run keeps the fetch and the filtering
        /// off the UI thread.
        /// </summary>
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                //mandamos una tarea para que no congele la aplicación
                await Task.Run(() => LoadProjects(null)).ConfigureAwait(true);
            }
        }

        private async void cmdSearchProject_Click(object sender, RoutedEventArgs e)
        {
            await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
        }

        private async void txtSearchDataCard_KeyDown(object sender, KeyEventArgs e)
        {
            // In WPF, Key.Enter and Key.Return share one value. Setting Handled stops the key from
            // being processed further.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                await SearchDataCard().ConfigureAwait(true);
            }
        }

        private async void txtSearchProject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
            }
        }

        private async void lstProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // projects is null before the first load completes or when the service returned null,
            // so there is nothing to map.
            if (projects == null)
            {
                return;
            }

            var projectDetail = getSelectedProject();

            await SetLabelTitleProject(projectDetail).ConfigureAwait(true);
            await SetComboLabelFields(projectDetail).ConfigureAwait(true);
        }

        private async void cmdMarkDataCards_Click(object sender, RoutedEventArgs e)
        {


            // No page means no search since the last change of project, so there are no rows to
            // mark.
            if (dataCardListPage == null) return;

            List<string> dataCardIds = await dataCardListPage.GetSelectedRows().ConfigureAwait(true);

            if (dataCardIds.Count == 0)
            {
                MessageBox.Show(mainWindow, "Selecciona por lo menos un registro para continuar", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The dialog gets the page itself rather than the ids read above. ShowDialog blocks
            // until the dialog closes.
            SendInvitationDialog sendInvitationDialog = new SendInvitationDialog(selectedProject, dataCardListPage);
            sendInvitationDialog.Owner = mainWindow;
            sendInvitationDialog.ShowDialog();

        }

        private async void cmdSearchDataCards_Click(object sender, RoutedEventArgs e)
        {
            await SearchDataCard().ConfigureAwait(true);
        }
        #endregion
    }
}
