/*
 * Lets the user pick a project, search its data cards filtered by print status, and mark the
 * chosen rows ready to print. Each time the control becomes visible, projects are fetched from the
 * API service off the UI thread. Picking a project clears the result frame and fills the
 * label-field combo. A search turns the text box, combo and status check boxes into a LocalSearch
 * plus a list of trace-status codes, then shows a new DataCardListPage. Marking asks for
 * confirmation, sends a READY_TO_PRINT entry for each selected row in a single call, then reruns
 * the search so the frame shows the new statuses.
 */
using Microsoft.Win32;
using FenleBex.Dto;
using FenleBex.Service;
using FenleBex.Util;
using Squirrel;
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
    /// Interaction logic for SendPrintView.xaml
    /// </summary>
    public partial class SendPrintView : UserControl
    {
        /// <summary>
        /// Owner window for every message box this view shows.
        /// </summary>
        private MainWindow mainWindow;
        private IAPIService aPIService = new APIService();

        /// <summary>
        /// Holds the list fetched and filtered by LoadProjects. It is also lstProjects'
        /// ItemsSource, so a list index picks the matching entry.
        /// </summary>
        private List<ProjectDetail> projects;
        private ProjectDetail selectedProject;
        /// <summary>
        /// Result page now in MainFrame. It is null until a search runs and again after each change
        /// of project; marking requires it.
        /// </summary>
        private DataCardListPage dataCardListPage;
        /// <summary>
        /// Logger named after this class; the marking handler writes failures to it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SendPrintView(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        #region Methods
        

        public async Task SearchDataCard()
        {
            LocalSearch localSearch = LoadLocalSearch();
            await SetDataCardListPage(localSearch).ConfigureAwait(true);
        }

        private async Task SetDataCardListPage(LocalSearch localSearch)
        {
            // The new page is kept in the field so marking reads the rows the user sees.
            dataCardListPage = DataCardListPage.NewInstance;
            MainFrame.Content = dataCardListPage;

            // Each checked box adds its group of codes. Checking the new and reprint boxes, for
            // example, gives NEW, UPDATED, DOWNLOADED, PRINTED, PRINTED_AGAIN. With no box
            // checked, an empty list (not null) is passed.
            List<string> traceStatuses = new List<string>();

            if (chkNewPrintStatus.IsChecked == true)
            {
                traceStatuses.Add("NEW");
                traceStatuses.Add("UPDATED");
            }

            if (chkReadyPrintStatus.IsChecked == true)
            {
                traceStatuses.Add("READY_TO_PRINT");
            }

            if (chkReprintStatus.IsChecked == true)
            {
                traceStatuses.Add("DOWNLOADED");
                traceStatuses.Add("PRINTED");
                traceStatuses.Add("PRINTED_AGAIN");
            }


            // The view tag and the status list go to the page along with the text filter and the
            // project. The project may be null.
            await dataCardListPage.ShowList(this, CURRENT_VIEW.SEND_PRINT, localSearch, selectedProject, traceStatuses, false, false).ConfigureAwait(true);
        }

        private LocalSearch LoadLocalSearch()
        {
            var localSearch = new LocalSearch();

            // An empty box yields null, meaning no text filter.
            var searchText = string.IsNullOrEmpty(txtSearchDataCard.Text) ? null : txtSearchDataCard.Text;
            string labelId = null;

            if (cmbLabelFields.SelectedItem != null)
            {
                var item = (KeyValuePair<string, string>)cmbLabelFields.SelectedItem;
                // The first combo entry's empty key becomes a null LabelId, meaning all fields.
                labelId = string.IsNullOrEmpty(item.Key) ? null : item.Key;
            }

            localSearch.SearchText = searchText;
            localSearch.LabelId = labelId;

            return localSearch;
        }



        #endregion

        #region ProjectMethods
        private async Task SetLabelTitleProject(ProjectDetail projectDetail)
        {
            // A change of project drops the previous project's result page, so its rows are never
            // marked for another project or for none.
            dataCardListPage = null;
            MainFrame.Content = null;
            if (projectDetail != null)
            {
                // Removes the back entry so the frame cannot return to the cleared page.
                MainFrame.NavigationService.RemoveBackEntry();
                lblProjectTitleSelected.Content = "Proyecto seleccionado " + projectDetail.Name;
            }
            else
            {
                MainFrame.NavigationService.RemoveBackEntry();
                lblProjectTitleSelected.Content = "Seleccionar proyecto para continuar";
            }
            // Completes at once; all work above ran synchronously.
            await Task.FromResult((object)null).ConfigureAwait(true);
        }

        private async Task SetComboLabelFields(ProjectDetail projectDetail)
        {
            if (projectDetail != null)
            {
                List<DataItem> items = projectDetail.Labels;
                if (items != null)
                {
                    // The combo is cleared and refilled only when Labels is not null; otherwise
                    // its earlier entries remain.
                    cmbLabelFields.Items.Clear();

                    cmbLabelFields.Items.Add(new KeyValuePair<string, string>(string.Empty, "Todos los campos"));

                    // The sort shows fields in LabelOrder; OrderBy is stable for equal orders.
                    items = items.OrderBy(x => x.LabelOrder).ToList();

                    items.ForEach(item =>
                    {
                        cmbLabelFields.Items.Add(new KeyValuePair<string, string>(item.LabelId, item.LabelText));
                    });
                    // Selecting the first entry resets the filter to all fields whenever the
                    // project changes.
                    cmbLabelFields.SelectedIndex = 0;
                }
            }
            await Task.FromResult((object)null).ConfigureAwait(true);
        }

        private ProjectDetail getSelectedProject()
        {
            // SelectedIndex is -1 with no selection; any other value indexes projects directly.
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
        /// Fetches the user's projects, optionally keeps those whose name, description or creation
        /// value contains searchText ignoring case, and shows them. Every UI change goes through
        /// Dispatcher.Invoke, because this may run on a pool thread.
        /// </summary>
        private async Task LoadProjects(string searchText = null)
        {
            //Se actualiza para indicar que se esta consultando la lista
            this.Dispatcher.Invoke(() =>
            {
                lstProjects.ItemsSource = new List<ProjectDetail>();
                pgbProjectSearch.Visibility = Visibility.Visible;
            });

            // ConfigureAwait(false) may resume on a pool thread, hence the dispatched update
            // below.
            projects = await aPIService.GetAllAvailableProjectsByUser().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(searchText) && projects != null)
            {
                // The filter works locally on the full fetched list; a null field never matches.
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
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible triggers a load. Task.Run keeps the fetch off the UI
            // thread, and the list is refetched each time the control is shown.
            if ((bool)e.NewValue)
            {
                //mandamos una tarea para que no congele la aplicación
                await Task.Run(() => LoadProjects(null)).ConfigureAwait(true);
            }
        }

        private async void lstProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // projects is null before any load completes or when the service returned null, so no
            // index can be mapped.
            if (projects == null)
            {
                return;
            }

            var projectDetail = getSelectedProject();

            await SetLabelTitleProject(projectDetail).ConfigureAwait(true);
            await SetComboLabelFields(projectDetail).ConfigureAwait(true);
        }
        private async void cmdSearchProject_Click(object sender, RoutedEventArgs e)
        {
            await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
        }

        private async void txtSearchProject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await LoadProjects(txtSearchProject.Text).ConfigureAwait(true);
            }
        }

        private async void txtSearchDataCard_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Enter and Key.Return are one value in WPF. Setting Handled stops further
            // processing of the key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                await SearchDataCard().ConfigureAwait(true);
            }
        }

        private async void cmdSearchDataCards_Click(object sender, RoutedEventArgs e)
        {
            await SearchDataCard().ConfigureAwait(true);
        }

        private async void cmdMarkDataCards_Click(object sender, RoutedEventArgs e)
        {
            // Without a page there are no rows to mark, so nothing happens.
            if (dataCardListPage == null) return;

            List<string> dataCardIds = await dataCardListPage.GetSelectedRows().ConfigureAwait(true);

            if (dataCardIds.Count == 0)
            {
                MessageBox.Show(mainWindow, "Selecciona por lo menos un registro para continuar", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            // The user must confirm before any status is sent; answering No ends the handler with
            // no change.
            string messageBody = "Al continuar se acepta que los datos están completos" + Environment.NewLine + "y se consideran para impresión.¿Deseas continuar?";
            MessageBoxResult result = MessageBox.Show(mainWindow, messageBody, "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Builds one entry per selected id, each with the selected project's id and
                // READY_TO_PRINT. Three ids give three entries, all sent in one request.
                TraceStatusListResource statusListResource = new TraceStatusListResource();

                dataCardIds.ForEach(item =>
                {
                    var traceStatus = new TraceStatusResource();

                    traceStatus.DataCardId = item;
                    traceStatus.ProjectId = selectedProject.ProjectId;
                    traceStatus.TraceStatus = "READY_TO_PRINT";
                    statusListResource.DataCards.Add(traceStatus);
                });

                try
                {
                    // The wait cursor is set and cleared through the application dispatcher. The
                    // finally block clears it again, so it is reset even when the call throws.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait; // Set mouse visual to busy on UI thread.
                    });
                    // A single call changes the status of every selected card.
                    await aPIService.ChangeDataCardStatus(statusListResource).ConfigureAwait(true);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });

                    MessageBox.Show(mainWindow, "Las credenciales se marcaron para impresión satisfactoriamente", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // Any exception gives one error box and logs only its message.
                    MessageBox.Show(mainWindow, "Ocurrió un error al marcar las credenciales para impresión.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    log.Error(ex.Message);
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                    // The search reruns with the current filters after both success and failure.
                    // This builds a new page, so marked rows show or drop out according to the
                    // checked statuses.
                    await SearchDataCard().ConfigureAwait(true);
                }

            }
        }

        #endregion
    }
}
