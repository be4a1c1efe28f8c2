/*
 * ShowList stores the view, search, project and status filter in fields and builds the grid's
 * columns, then LoadPage fills the rows. The paging buttons call LoadPage again with the same
 * stored filter. Each load builds new DataCardRow objects, from local cards or from API payloads,
 * with their fields keyed by label id so the "Fields[labelId]" column bindings resolve. That load
 * replaces the rows list, which the selection getters and the detail button then read. When the
 * parent is a DataCardGridView in the grid view, each load also pushes counters to it, and the
 * detail button hands it the current page.
 */
using log4net;
using FenleBex.Dto;
using FenleBex.Model;
using FenleBex.Service;
using FenleBex.Util;
using FenleBex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DataCard = FenleBex.Repository.DataCard;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace FenleBex.View
{
    /// <summary>
    /// One page of a project's records in a grid, with paging. Local and Sincronizado projects are
    /// read from the local store and paged in memory; any other project is paged by the API.
    /// </summary>
    public partial class DataCardListPage : Page
    {
        /// <summary>
        /// Rows per page, used both to page local cards in memory and as the page size sent to the
        /// API.
        /// </summary>
        private const int PAGE_SIZE = 50;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IAPIService aPIService = new APIService();
        private IDataCardService dataCardService = new DataCardService();
        private ICaptureService captureService = new CaptureService();

        /// <summary>
        /// The hosting control. Only a DataCardGridView parent receives counters and detail
        /// requests.
        /// </summary>
        private UserControl parent;
        private CURRENT_VIEW view;
        private LocalSearch search;
        private ProjectDetail project;
        /// <summary>
        /// Status filter for API queries. When null, the filter comes from search.TraceStatus
        /// instead.
        /// </summary>
        private List<string> traceStatuses;
        private bool showInvitations;
        /// <summary>
        /// currentPage is 1-based. totalPages is at least 1 even with no records, so the label
        /// reads "Página 1 de 1".
        /// </summary>
        private int currentPage = 1;
        private int totalPages = 1;
        /// <summary>
        /// Each load builds new row objects, so ticks made on one page are not carried to another.
        /// </summary>
        private List<DataCardRow> rows = new List<DataCardRow>();

        /// <summary>
        /// A new page each time, so a new search never keeps the ticks of the previous one.
        /// </summary>
        public static DataCardListPage NewInstance => new DataCardListPage();

        public DataCardListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the columns for the project and shows its first page. In the grid a null project
        /// means the session's current one; with no project, the page stays empty. traceStatuses, when null, is
        /// taken from the comma-separated search.TraceStatus.
        /// </summary>
        public async Task ShowList(UserControl parent, CURRENT_VIEW view, LocalSearch search, ProjectDetail project, List<string> traceStatuses, bool openDetail, bool showInvitations)
        {
            this.parent = parent;
            this.view = view;
            this.search = search ?? new LocalSearch();
            // Only the grid view falls back to the session's project. Other views that pass null
            // leave project null, and the method stops below.
            this.project = project ?? (view == CURRENT_VIEW.DATA_CARD_GRID ? LocalSession.GetCurrentProject() : null);
            this.traceStatuses = traceStatuses;
            this.showInvitations = showInvitations;
            // Returning here leaves any columns and rows from an earlier call on screen.
            if (this.project == null)
            {
                return;
            }
            // Columns are rebuilt on every call because each project has its own labels.
            BuildColumns(openDetail);
            await LoadPage(1).ConfigureAwait(true);
        }

        /// <summary>
        /// Ids of the ticked rows of the page on screen; empty when none is ticked.
        /// </summary>
        public Task<List<string>> GetSelectedRows()
        {
            return Task.FromResult(rows.Where(r => r.Selected).Select(r => r.DataCardId).ToList());
        }

        /// <summary>
        /// Each ticked row's id with its value for labelId, null when the row has no such value.
        /// </summary>
        public Task<List<KeyValuePair<string, string>>> GetSelectedRows(string labelId)
        {
            // A null labelId gives null for every row rather than passing a null key to the
            // dictionary lookup, which would throw.
            return Task.FromResult(rows.Where(r => r.Selected).Select(r => new KeyValuePair<string, string>(
                r.DataCardId,
                labelId != null && r.Fields.TryGetValue(labelId, out string value) ? value : null)).ToList());
        }

        private void BuildColumns(bool openDetail)
        {
            dgdDataCards.Columns.Clear();
            // TwoWay binding with the PropertyChanged trigger writes the tick to the row as soon
            // as it is clicked, so GetSelectedRows sees it without the cell having to lose focus.
            dgdDataCards.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = Constants.PROPERTY_SELECTION_TEXT,
                Binding = new Binding("Selected") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                ElementStyle = (Style)FindResource("SelectionCheckBoxStyle")
            });
            if (openDetail)
            {
                // The detail column is added only when openDetail is true. Its cell template is a
                // resource of this page.
                dgdDataCards.Columns.Add(new DataGridTemplateColumn
                {
                    Header = Constants.PROPERTY_DETAIL_ROW,
                    CellTemplate = (DataTemplate)FindResource("DetailButtonTemplate"),
                    IsReadOnly = true
                });
            }
            foreach (DataItem label in GetLabels())
            {
                // Each binding indexes the row's Fields dictionary by label id. BuildFields adds
                // every label id as a key, so each of these bindings finds an entry.
                AddTextColumn(label.LabelText, "Fields[" + label.LabelId + "]");
            }
            AddTextColumn(Constants.PROPERTY_HAS_IMAGE, "Photo");
            AddTextColumn(Constants.PROPERTY_LAST_STATUS, "Status");
            AddTextColumn(Constants.PROPERTY_LAST_DATE, "StatusDate");
            AddTextColumn(Constants.PROPERTY_CREATE_DATE, "Created");
            AddTextColumn(Constants.PROPERTY_UPDATED_DATE, "Updated");
            AddTextColumn(Constants.PROPERTY_REVIEWED, "Reviewed");
            AddTextColumn(Constants.PROPERTY_FAVORITE, "Favorite");
            // The invitation column is added only when showInvitations is true, matching the load
            // step that fills it.
            if (showInvitations)
            {
                AddTextColumn(Constants.PROPERTY_SELF_INVITE, "Invitation");
            }
        }

        private void AddTextColumn(string header, string path)
        {
            dgdDataCards.Columns.Add(new DataGridTextColumn
            {
                Header = header,
                Binding = new Binding(path) { Mode = BindingMode.OneWay },
                IsReadOnly = true
            });
        }

        /// <summary>
        /// The project's labels with an id, in LabelOrder.
        /// </summary>
        private List<DataItem> GetLabels()
        {
            // A null label list gives no label columns. Labels with an empty id are dropped
            // because they cannot serve as dictionary keys.
            return (project.Labels ?? new List<DataItem>())
                .Where(x => !string.IsNullOrEmpty(x.LabelId))
                .OrderBy(x => x.LabelOrder)
                .ToList();
        }

        private bool IsLocalProject()
        {
            return project.ProjectStatus == Constants.PROJECT_STATUS_LOCAL || project.ProjectStatus == Constants.PROJECT_STATUS_SYNC;
        }

        /// <summary>
        /// Queries the page (1-based) with the filter ShowList received and shows it. In the grid
        /// view the search and project counters are updated as well.
        /// </summary>
        private async Task LoadPage(int page)
        {
            // Both buttons are disabled during the load, so another click cannot start a second
            // load while this one runs.
            Dispatcher.Invoke(() =>
            {
                cmdPreviousPage.IsEnabled = false;
                cmdNextPage.IsEnabled = false;
            });
            // Counters go only to a DataCardGridView parent in the grid view. In every other case
            // gridView stays null and no counters are sent.
            DataCardGridView gridView = view == CURRENT_VIEW.DATA_CARD_GRID ? parent as DataCardGridView : null;
            try
            {
                if (IsLocalProject())
                {
                    // The whole filtered result is loaded and then paged in memory. A null result
                    // from the service counts as empty.
                    List<DataCard> cards = await dataCardService.SearchDataCards(project.ProjectId, search).ConfigureAwait(true) ?? new List<DataCard>();
                    // Ceiling division. For example, 120 cards give (120+49)/50 = 3 pages, and 0
                    // cards give 0, which is raised to 1.
                    totalPages = Math.Max(1, (cards.Count + PAGE_SIZE - 1) / PAGE_SIZE);
                    // The requested page is clamped to the range 1 to totalPages. For example, a
                    // request for page 4 of 3 shows page 3.
                    currentPage = Math.Min(Math.Max(page, 1), totalPages);
                    // Page 2 skips 50 cards and takes up to 50, which gives cards 51 to 100.
                    rows = cards.Skip((currentPage - 1) * PAGE_SIZE).Take(PAGE_SIZE).Select(RowFromLocal).ToList();
                    if (gridView != null)
                    {
                        // A second, unfiltered search of the same project supplies the
                        // whole-project totals shown beside the search counts.
                        List<DataCard> allCards = await dataCardService.SearchDataCards(project.ProjectId, new LocalSearch()).ConfigureAwait(true) ?? new List<DataCard>();
                        int withImage = cards.Count(HasPrimaryImage);
                        int allWithImage = allCards.Count(HasPrimaryImage);
                        // The "without image" figure is the count minus those with a primary
                        // image. For example, 120 found with 80 having an image gives 40.
                        gridView.SetSearchCounters(cards.Count.ToString(), withImage.ToString(), (cards.Count - withImage).ToString(),
                            allCards.Count.ToString(), allWithImage.ToString(), (allCards.Count - allWithImage).ToString());
                    }
                }
                else
                {
                    // For remote projects the API does the filtering and paging. Explicit
                    // traceStatuses take precedence over the comma list in the search.
                    FilterResource filter = new FilterResource
                    {
                        ProjectId = project.ProjectId,
                        SearchText = search.SearchText,
                        LabelId = search.LabelId,
                        TraceStatus = traceStatuses ?? SplitTraceStatus(search.TraceStatus)
                    };
                    DataCardPage result = await aPIService.GetDataCardsByFilterAsync(filter, search, page, PAGE_SIZE).ConfigureAwait(true) ?? new DataCardPage();
                    // Unlike the local branch, the requested page is used as it is. totalPages
                    // comes from the response and is at least 1.
                    currentPage = page;
                    totalPages = Math.Max(1, result.TotalPages);
                    rows = (result.DataCards ?? new List<ApiDataCardPayload>()).Select(RowFromApi).ToList();
                    // The response gives no image split for the whole project, so the last two
                    // counters are left blank.
                    gridView?.SetSearchCounters(result.TotalRecords.ToString(), result.TotalWithImage.ToString(), result.TotalWithoutImage.ToString(),
                        result.TotalRecordsInProject.ToString(), "", "");
                }
                // Invitations are read after the rows are built, because SetInvitations reads and
                // updates rows.
                if (showInvitations)
                {
                    await SetInvitations().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while reading invitations, empties the grid.
                // currentPage and totalPages keep whatever the failed load had already set.
                log.Error(ex);
                rows = new List<DataCardRow>();
                MessageBox.Show(Window.GetWindow(parent), "Ocurrió un error al consultar los registros.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // This runs whether or not the load failed. It re-enables only the buttons that lead
            // to an existing page.
            Dispatcher.Invoke(() =>
            {
                dgdDataCards.ItemsSource = rows;
                lblPage.Content = "Página " + currentPage + " de " + totalPages;
                cmdPreviousPage.IsEnabled = currentPage > 1;
                cmdNextPage.IsEnabled = currentPage < totalPages;
                pnlPaging.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Reads the invitation status of the page's records from the capture service. Local
        /// records have no invitations.
        /// </summary>
        private async Task SetInvitations()
        {
            if (IsLocalProject())
            {
                // Local rows get the not-applicable text without a call to the service.
                rows.ForEach(r => r.Invitation = Constants.MESSAGE_SELF_CAPTURE_INVITE_NA);
                return;
            }
            if (rows.Count == 0)
            {
                return;
            }
            SelfCaptureStatusList request = new SelfCaptureStatusList
            {
                DataCards = rows.Select(r => new SelfCapture { ProjectId = r.ProjectId, DataCardId = r.DataCardId }).ToList()
            };
            // One request covers the whole page. A null answer leaves every row marked as not
            // self-captured.
            SelfCaptureStatusList answer = await captureService.GetStatusFromDataCards(request).ConfigureAwait(true);
            List<SelfCapture> statuses = answer?.DataCards ?? new List<SelfCapture>();
            rows.ForEach(r =>
            {
                // Rows missing from the answer count as not self-captured. If an id appears twice,
                // the first entry wins.
                SelfCapture status = statuses.FirstOrDefault(s => s.DataCardId == r.DataCardId);
                r.Invitation = status == null ? Constants.MESSAGE_SELF_CAPTURE_NOT_SELF_CAPTURE : SelfCaptureText(status.Status);
            });
        }

        /// <summary>
        /// Local cards keep their fields as JSON in Data, which is parsed here. Status, StatusDate,
        /// Reviewed and Favorite are not set, so those columns stay empty for local projects.
        /// </summary>
        private DataCardRow RowFromLocal(DataCard card)
        {
            return new DataCardRow
            {
                DataCardId = card.CardId,
                ProjectId = project.ProjectId,
                HasImage = HasPrimaryImage(card),
                Fields = BuildFields(card.Data == null ? null : Utilities.DeserializeDataItemList(card.Data)),
                Created = FormatDate(card.Created),
                Updated = FormatDate(card.Updated)
            };
        }

        private DataCardRow RowFromApi(ApiDataCardPayload card)
        {
            return new DataCardRow
            {
                DataCardId = card.DataCardId,
                ProjectId = project.ProjectId,
                HasImage = card.HasImage,
                Fields = BuildFields(card.Data),
                Status = TraceStatusText(card.TraceStatus),
                StatusDate = FormatDate(card.TraceStatusDate),
                Created = FormatDate(card.Created),
                Updated = FormatDate(card.Updated),
                Reviewed = YesNo(card.Reviewed),
                Favorite = YesNo(card.Favorite)
            };
        }

        /// <summary>
        /// One key per project label, so every label column finds its key; values the record
        /// lacks stay null.
        /// </summary>
        private Dictionary<string, string> BuildFields(List<DataItem> items)
        {
            // GroupBy collapses duplicate label ids, which ToDictionary would otherwise reject.
            // Every value starts as null.
            Dictionary<string, string> fields = GetLabels().GroupBy(x => x.LabelId).ToDictionary(x => x.Key, x => (string)null);
            foreach (DataItem item in items ?? new List<DataItem>())
            {
                // Items whose id is not a project label are still added as extra keys. A later
                // item overwrites an earlier one with the same id.
                if (!string.IsNullOrEmpty(item.LabelId))
                {
                    fields[item.LabelId] = item.Text;
                }
            }
            return fields;
        }

        private static bool HasPrimaryImage(DataCard card)
        {
            // Only an attached object whose type is PRIMARY_IMAGE counts; other stored files do
            // not.
            return card.ObjectStorages != null && card.ObjectStorages.Any(o => o.FileType == Constants.PRIMARY_IMAGE);
        }

        private static List<string> SplitTraceStatus(string traceStatus)
        {
            if (string.IsNullOrEmpty(traceStatus))
            {
                return new List<string>();
            }
            // Empty pieces are dropped and the rest are trimmed. For example, "a, b,,c" becomes a,
            // b and c.
            return traceStatus.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        private static string TraceStatusText(string traceStatus)
        {
            // New and updated both read as pending to print. The printed, printed-again and
            // downloaded states share one text. Any other code, null included, is shown as it is.
            switch (traceStatus)
            {
                case Constants.TRACE_STATUS_NEW:
                case Constants.TRACE_STATUS_UPDATED:
                    return Constants.MESSAGE_TRACE_STATUS_PENDING_TO_PRINT;
                case Constants.TRACE_STATUS_READY_TO_PRINT:
                    return Constants.MESSAGE_TRACE_STATUS_READY_TO_PRINT;
                case Constants.TRACE_STATUS_PRINTED:
                case Constants.TRACE_STATUS_PRINTED_AGAIN:
                case Constants.TRACE_STATUS_DOWNLOADED:
                    return Constants.MESSAGE_TRACE_STATUS_PRINTED_AGAIN;
                default:
                    return traceStatus;
            }
        }

        private static string SelfCaptureText(string status)
        {
            switch (status)
            {
                case Constants.SELF_CAPTURE_ERROR:
                    return Constants.MESSAGE_SELF_CAPTURE_ERROR;
                case Constants.SELF_CAPTURE_READY_FOR_UPDATE:
                    return Constants.MESSAGE_SELF_CAPTURE_READY_FOR_UPDATE;
                case Constants.SELF_CAPTURE_READY_FOR_SEND:
                    return Constants.MESSAGE_SELF_CAPTURE_READY_FOR_SEND;
                case Constants.SELF_CAPTURE_SENT:
                    return Constants.MESSAGE_SELF_CAPTURE_SENT;
                case Constants.SELF_CAPTURE_SCHEDULED:
                    return Constants.MESSAGE_SELF_CAPTURE_SCHEDULED;
                case Constants.SELF_CAPTURE_CARD_UPDATED:
                    return Constants.MESSAGE_SELF_CAPTURE_CARD_UPDATED;
                default:
                    // Any other status is shown as it is; a null status reads as not
                    // self-captured.
                    return status ?? Constants.MESSAGE_SELF_CAPTURE_NOT_SELF_CAPTURE;
            }
        }

        private static string YesNo(bool? value)
        {
            // Three outcomes: null gives an empty cell, otherwise the cell shows Sí or No.
            return value == null ? "" : (value.Value ? "Sí" : "No");
        }

        private static string FormatDate(DateTime? date)
        {
            // A null date gives an empty cell. Other dates are shown as day/month/year with a
            // 24-hour time.
            return date == null ? "" : date.Value.ToString("dd/MM/yyyy HH:mm");
        }

        /// <summary>
        /// Opens the clicked row in the grid view's detail page, passing the whole page in order so
        /// the detail can move to the previous and next rows.
        /// </summary>
        private async void DetailButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row it sits in. Anything else, or a parent that is
            // not a DataCardGridView, makes the click do nothing.
            DataCardRow clicked = ((FrameworkElement)sender).DataContext as DataCardRow;
            DataCardGridView gridView = parent as DataCardGridView;
            if (clicked == null || gridView == null)
            {
                return;
            }
            // Selected is true only on the clicked row, which tells the detail page where to
            // start. The grid's own ticks are not passed.
            List<object> pageRows = rows.Select(r => (object)new
            {
                Selected = r == clicked,
                r.DataCardId,
                r.ProjectId,
                r.HasImage
            }).ToList();
            try
            {
                await gridView.SetDataCardDetailPage(pageRows, false).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(Window.GetWindow(parent), "Ocurrió un error al abrir el registro.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void cmdPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            // This check repeats the button's enabled state, so a click at the first page loads
            // nothing.
            if (currentPage > 1)
            {
                await LoadPage(currentPage - 1).ConfigureAwait(true);
            }
        }

        private async void cmdNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Likewise, at the last page no further page is requested.
            if (currentPage < totalPages)
            {
                await LoadPage(currentPage + 1).ConfigureAwait(true);
            }
        }
    }
}
