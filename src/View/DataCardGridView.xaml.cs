/*
 * A WPF user control whose MainFrame shows either a credential list page or the shared credential
 * detail page. When the control becomes visible it loads a default list (trace status NEW,UPDATED)
 * and then fills the label combo. The search button or Enter key reads the search controls into a
 * LocalSearch through LoadLocalSearch and GetTraceStatus, then replaces the frame with a fresh
 * DataCardListPage. The new-card button opens the detail page with a placeholder row, and the mark
 * command sends the selected ids to APIService as READY_TO_PRINT and then repeats the search.
 */
using log4net;
using NuGet;
using FenleBex.Dto;
using FenleBex.Service;
using FenleBex.Util;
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

    public partial class DataCardGridView : UserControl
    {
        /// <summary>
        /// Logger for this type; the visibility handler and the mark handler use it to record
        /// exceptions they catch.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Owner window passed to every MessageBox.Show call in this control.
        /// </summary>
        public MainWindow MainWindow { get; }

        /// <summary>
        /// Service instance created with the control; only cmdMarkDataCards_Click calls it.
        /// </summary>
        private IAPIService aPIService = new APIService();

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public DataCardGridView(MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
        }

        /// <summary>
        /// Método para consultar un las credenciales según el criterio proporcionado
        /// </summary>
        public async Task SearchDataCard()
        {
            LocalSearch localSearch = LoadLocalSearch();
            // ConfigureAwait(true) keeps the continuation on the UI thread, which the frame and
            // controls require.
            await SetDataCardListPage(localSearch).ConfigureAwait(true);
        }

        private LocalSearch LoadLocalSearch()
        {
            LocalSearch localSearch = new LocalSearch();

            // Empty search text is turned into null, so an empty box and no text produce the same
            // LocalSearch.
            string SearchText = string.IsNullOrEmpty(TxtSearch.Text) ? null : TxtSearch.Text;
            string LabelId = null;
            if (ComboLabelFields.SelectedItem != null)
            {
                // The cast holds because SetComboLabelFields adds only KeyValuePair<string,string>
                // items. The first item has an empty key, which becomes a null LabelId.
                KeyValuePair<string, string> label = (KeyValuePair<string, string>)ComboLabelFields.SelectedItem;
                LabelId = string.IsNullOrEmpty(label.Key) ? null : label.Key;
            }

            // IsChecked is a bool?, so a null state counts as unchecked.
            bool advancedsearch = tglAdvancedSearch.IsChecked == true;
            localSearch.SearchText = SearchText;
            localSearch.LabelId = LabelId;
            localSearch.AllItems = !advancedsearch;
            // With advanced search off, all four filters are null whatever the combos show, but
            // TraceStatus below is still read from the status combos.
            if (localSearch.AllItems == true)
            {
                localSearch.WithImage = null;
                localSearch.WithoutImage = null;
                localSearch.Reviewed = null;
                localSearch.Favorite = null;
            }
            else
            {
                // Index 0, or -1 for no selection, means no image filter. Index 1 sets only
                // WithImage and index 2 sets only WithoutImage; the other flag keeps its default,
                // and indexes above 2 set neither.
                if(cboFilterImage.SelectedIndex == 0 || cboFilterImage.SelectedIndex == -1)
                {
                    localSearch.WithImage = null;
                    localSearch.WithoutImage = null;

                }
                else if (cboFilterImage.SelectedIndex == 1)
                {
                    localSearch.WithImage = true;

                }
                else if (cboFilterImage.SelectedIndex == 2)
                {
                    localSearch.WithoutImage = true;
                }

                // Index 1 means reviewed only and index 2 means not reviewed; 0 or -1 leaves the
                // filter null.
                if (cboFilterReview.SelectedIndex == 0 || cboFilterReview.SelectedIndex == -1)
                {
                    localSearch.Reviewed = null;

                }
                else if (cboFilterReview.SelectedIndex == 1)
                {
                    localSearch.Reviewed = true;

                }
                else if (cboFilterReview.SelectedIndex == 2)
                {
                    localSearch.Reviewed = false;
                }

                // Favorite uses the same mapping: 1 gives true, 2 gives false, and 0 or -1 gives
                // null.
                if (cboFilterFavorite.SelectedIndex == 0 || cboFilterFavorite.SelectedIndex == -1)
                {
                    localSearch.Favorite = null;

                }
                else if (cboFilterFavorite.SelectedIndex == 1)
                {
                    localSearch.Favorite = true;

                }
                else if (cboFilterFavorite.SelectedIndex == 2)
                {
                    localSearch.Favorite = false;
                }
            }
            // Once the toggle has been unchecked, EnableAdvancedFilters has reset the status
            // combos, so this yields "NEW,UPDATED", the same as the default list.
            localSearch.TraceStatus = GetTraceStatus();
            return localSearch;
        }

        /// <summary>
        /// Each status combo at index 1 adds its group of statuses, in a fixed order. For example,
        /// New=1 and PrintedAgain=1 give "NEW,UPDATED,PRINTED,PRINTED_AGAIN,DOWNLOADED". If no
        /// group is selected, the method returns null rather than an empty string.
        /// </summary>
        public string GetTraceStatus()
        {
            List<string> traceStatusList = new List<string>();
            if(cboStatusNew.SelectedIndex == 1)
            {
                traceStatusList.Add("NEW");
                traceStatusList.Add("UPDATED");
            }
            if (cboStatusReadyToPrint.SelectedIndex == 1)
            {
                traceStatusList.Add("READY_TO_PRINT");
            }
            if (cboStatusPrintedAgain.SelectedIndex == 1)
            {
                traceStatusList.Add("PRINTED");
                traceStatusList.Add("PRINTED_AGAIN");
                traceStatusList.Add("DOWNLOADED");

            }
            if (traceStatusList.IsEmpty())
            {
                return null;
            }
            return string.Join(",", traceStatusList);
        }

        /// <summary>
        /// Método para cargar la página de detalle de una credencial
        /// </summary>
        /// <param name="CurrentPage">Objeto con los datos de la credencial a mostrar</param>
        public async Task SetDataCardDetailPage(List<object> CurrentPage, bool newDataCard = false)
        {
            // The detail page is a single shared instance, while the list uses a new instance on
            // every search. The parent is set before the page is placed in the frame and loaded.
            DataCardDetailPage currentPage = DataCardDetailPage.Instance;
            currentPage.SetUserControlParent(this);
            string ProjectStatus = LocalSession.GetCurrentProject().ProjectStatus;
            MainFrame.Content = currentPage;
            await currentPage.LoadDetail(this, CurrentPage, ProjectStatus, newDataCard).ConfigureAwait(true);
        }

        /// <summary>
        /// The combo is rebuilt only when a current project with labels exists; otherwise its
        /// existing items stay. Labels are sorted by LabelOrder after the "all fields" entry, and
        /// the selection is reset to that entry.
        /// </summary>
        private async Task SetComboLabelFields()
        {
            ProjectDetail project = LocalSession.GetCurrentProject();
            if (project != null && project.Labels != null)
            {
                ComboLabelFields.Items.Clear();
                ComboLabelFields.Items.Add(new KeyValuePair<string, string>(string.Empty, "Todos los campos"));
                List<DataItem> LabelList = project.Labels;
                LabelList = LabelList.OrderBy(x => x.LabelOrder).ToList();
                LabelList.ForEach(item =>
                {
                    ComboLabelFields.Items.Add(new KeyValuePair<string, string>(item.LabelId, item.LabelText));
                });
                ComboLabelFields.SelectedIndex = 0;
            }
            // No real asynchronous work happens here; the method awaits an already-completed task.
            await Task.FromResult<object>(null).ConfigureAwait(true);
        }

        /// <summary>
        /// Método para cargar la página con el listado de las credenciales del evento actual
        /// </summary>
        private async Task SetDataCardListPage(LocalSearch localSearch)
        {
            // A new list page on every search discards the previous list and its row selection.
            DataCardListPage currentPage = DataCardListPage.NewInstance;
            MainFrame.Content = currentPage;
            // An indeterminate invitation toggle counts as false.
            var showInvitations = tglShowInvitations.IsChecked.GetValueOrDefault();
            await currentPage.ShowList(this, CURRENT_VIEW.DATA_CARD_GRID, localSearch, null, null, true, showInvitations).ConfigureAwait(true);
        }

        private async Task NewDataCard()
        {
            List<object> CurrentPage = new List<object>();
            ProjectDetail ProjectDetail = LocalSession.GetCurrentProject();
            // Without a current project, nothing is opened.
            if (ProjectDetail != null)
            {
                // A new card is one selected row, in the shape DataCardDetailPage reads, with an
                // empty DataCardId and the current project's id.
                CurrentPage.Add(new
                {
                    Selected = true,
                    DataCardId = "",
                    ProjectId = ProjectDetail.ProjectId,
                    HasImage = false
                });
                await SetDataCardDetailPage(CurrentPage, true).ConfigureAwait(true);
            }
            await Task.FromResult<object>(null).ConfigureAwait(true);
        }

        private void EnableAdvancedFilters(bool enable)
        {
            // Returns early while the named filter controls are still null, so the toggle handlers
            // can fire before these controls exist.
            if(lblFilterImage == null)
            {
                return;
            }
            // Runs the changes through the control's dispatcher, on the UI thread.
            Dispatcher.Invoke(() => {
                lblFilterImage.IsEnabled = enable;
                cboFilterImage.IsEnabled = enable;
                lblFilterReview.IsEnabled = enable;
                cboFilterReview.IsEnabled = enable;
                lblFilterFavorite.IsEnabled = enable;
                cboFilterFavorite.IsEnabled = enable;
                lblStatusNew.IsEnabled = enable;
                cboStatusNew.IsEnabled = enable;
                lblStatusReadyToPrint.IsEnabled = enable;
                cboStatusReadyToPrint.IsEnabled = enable;
                lblStatusPrintedAgain.IsEnabled = enable;
                cboStatusPrintedAgain.IsEnabled = enable;
                // Disabling also resets the filters to the same defaults the visibility handler
                // uses: no image, review or favorite filter, and only the New status group.
                if (enable == false)
                {
                    cboFilterImage.SelectedIndex = 0;
                    cboFilterReview.SelectedIndex = 0;
                    cboFilterFavorite.SelectedIndex = 0;
                    cboStatusNew.SelectedIndex = 1;
                    cboStatusReadyToPrint.SelectedIndex = 0;
                    cboStatusPrintedAgain.SelectedIndex = 0;
                }
            });
        }

        /// <summary>
        /// Copies the six given strings into the counter labels as they are; nothing is formatted
        /// or checked.
        /// </summary>
        public void SetSearchCounters(string LblSearchTotal, string LblSearchWithImage, string LblSearchWithoutImage, string LblProjectTotal, string LblProjectWithImage, string LblProjectWithoutImage)
        {
            lblSearchTotal.Content = LblSearchTotal;
            lblSearchWithImage.Content = LblSearchWithImage;
            lblSearchWithoutImage.Content = LblSearchWithoutImage;
            lblProjectTotal.Content = LblProjectTotal;
            lblProjectWithImage.Content = LblProjectWithImage;
            lblProjectWithoutImage.Content = LblProjectWithoutImage;
        }

        /// <summary>
        /// Manejador del evento de cambio de visibilidad del control.
        /// Carga el listado de las credenciales del evento
        /// </summary>
        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs each time the control becomes visible, so the list is reloaded with defaults
            // rather than the current filters. It does nothing when no project is selected.
            if (IsVisible && LocalSession.GetCurrentProject() != null)
            {
                try
                {
                    // These defaults are set directly and do not read the search controls.
                    LocalSearch localSearch = new LocalSearch
                    {
                        SearchText = null,
                        LabelId = null,
                        AllItems = true,
                        WithImage = null,
                        WithoutImage = null,
                        Favorite = null,
                        Reviewed = null,
                        TraceStatus = "NEW,UPDATED"
                    };
                    await SetDataCardListPage(localSearch).ConfigureAwait(true);
                    // The label combo is filled after the list starts, so a failure while loading
                    // the list skips this step.
                    await SetComboLabelFields().ConfigureAwait(true);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are only logged; the user sees no message.
                    log.Error(ex);
                }
            }
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            await SearchDataCard().ConfigureAwait(true);
        }

        private async void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // In WPF, Key.Enter and Key.Return are the same value. Handled stops the key from
            // being processed further after the search starts.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                await SearchDataCard().ConfigureAwait(true);
            }
        }

        private async void BtnNewDataCard_Click(object sender, RoutedEventArgs e)
        {
            // A confirmation is asked only when the detail page is showing, because a new card
            // reuses that shared page and replaces its contents.
            if(MainFrame.Content != null && MainFrame.Content is DataCardDetailPage)
            {
                MessageBoxResult result = MessageBox.Show(MainWindow, "¿Crear nueva credencial? Perderás los cambios no guardados.", "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    await NewDataCard().ConfigureAwait(true);
                }
            }
            else
            {
                await NewDataCard().ConfigureAwait(true);
            }
        }

        private void tglAdvancedSearch_Checked(object sender, RoutedEventArgs e)
        {
            EnableAdvancedFilters(true);
        }

        private void tglAdvancedSearch_Unchecked(object sender, RoutedEventArgs e)
        {
            EnableAdvancedFilters(false);
        }

        private async void cmdMarkDataCards_Click(object sender, RoutedEventArgs e)
        {
            // The command works only while the list page is shown; otherwise it returns silently.
            DataCardListPage dataCardListPage = MainFrame.Content as DataCardListPage;
            if(dataCardListPage is null)
            {
                return;
            }
            List<string> dataCardIds = await dataCardListPage.GetSelectedRows().ConfigureAwait(true);
            // An empty selection shows a warning and sends nothing.
            if (dataCardIds.Count == 0)
            {
                MessageBox.Show(MainWindow, "Selecciona por lo menos un registro para continuar", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var msg = "Al continuar se acepta que los datos están completos" + System.Environment.NewLine + "y se consideran para impresión.¿Deseas continuar?";
            MessageBoxResult result = MessageBox.Show(MainWindow, msg, "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Builds one entry per selected id, each with the current project id and status
                // READY_TO_PRINT.
                TraceStatusListResource traceStatusListResource = new TraceStatusListResource();
                dataCardIds.ForEach(item =>
                {
                    TraceStatusResource traceStatusResource = new TraceStatusResource();
                    traceStatusResource.DataCardId = item;
                    traceStatusResource.ProjectId = LocalSession.GetCurrentProject().ProjectId;
                    traceStatusResource.TraceStatus = "READY_TO_PRINT";
                    traceStatusListResource.DataCards.Add(traceStatusResource);
                });
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The wait cursor covers the API call. The finally block clears it again,
                        // so a failure cannot leave it set.
                        Mouse.OverrideCursor = Cursors.Wait;
                    });
                    await aPIService.ChangeDataCardStatus(traceStatusListResource).ConfigureAwait(true);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                    MessageBox.Show(MainWindow, "Las credenciales se marcaron para impresión satisfactoriamente", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(MainWindow, $"Ocurrió un error al marcar las credenciales para impresión.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Only the exception message is logged, not the stack trace.
                    log.Error(ex.Message);
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                    });
                    // Runs after both success and failure and repeats the search with the current
                    // filters, replacing the list page and clearing its selection.
                    await SearchDataCard().ConfigureAwait(true);
                }

            }
        }
    }
}
