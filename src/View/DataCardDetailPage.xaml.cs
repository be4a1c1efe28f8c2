/*
 * Shows and edits one data card at a time: its labelled text fields and its primary image.
 * LoadDetail finds the selected row of the grid page and loads the card from the local store when
 * the project status is "Local" or "Sincronizado", and from the remote API otherwise. Both load
 * paths end in ShowPrimaryImage, which reads the image kept in LocalSession and stores a full-size
 * copy and a displayed copy there. The crop, scanner, file and settings tools replace that session
 * image and set NewPicture. Save compares a checksum of the label texts with the loaded one and
 * writes changes back through the same local-or-remote split.
 */
using log4net;
using Newtonsoft.Json;
using FenleBex.Dto;
using FenleBex.Repository;
using FenleBex.Service;
using FenleBex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WIA;
using Label = FenleBex.Repository.Label;

namespace FenleBex.View
{
    /// <summary>
    /// Lógica de interacción para DataCardDetailPage.xaml
    /// </summary>
    public partial class DataCardDetailPage : Page
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Single shared page; the constructor is private, so callers reach the page only through
        /// this property and its state carries over from one card to the next.
        /// </summary>
        public static DataCardDetailPage Instance { get; } = new DataCardDetailPage();

        private ILabelService labelService = new LabelService();
        private IDataCardService dataCardService = new DataCardService();
        private IProjectService projectService = new ProjectService();
        private IAPIService aPIService = new APIService();

        /// <summary>
        /// Grid set through SetUserControlParent; it is only used as the owner window for the
        /// delete prompt and the image settings dialog, so it must be set before those buttons are
        /// used.
        /// </summary>
        private DataCardGridView dataCardGridView;
        /// <summary>
        /// Crop overlay currently attached to the image, or the last one created;
        /// frameworkElement_Image tells whether it is still attached.
        /// </summary>
        private CroppingAdorner croppingAdorner;
        /// <summary>
        /// Non-null only while the crop adorner sits on DataCardImage; RemoveCropFromImage and
        /// AddRemoveFrame use it as the "crop active" flag.
        /// </summary>
        private FrameworkElement frameworkElement_Image;
        private Brush _brOriginal;
        private System.Windows.Shapes.Shape rect;
        /// <summary>
        /// Bitmap decoded by ShowPrimaryImage; in fitted mode it is replaced by the resized copy.
        /// </summary>
        private BitmapSource bitmapSource;
        /// <summary>
        /// Rows of the grid's current page, read through dynamic members Selected, DataCardId,
        /// ProjectId and HasImage; the navigation buttons rebuild it to move the selection.
        /// </summary>
        private List<dynamic> CurrentPage;
        /// <summary>
        /// Status string that decides between the local store and the remote API for loading,
        /// saving and deleting.
        /// </summary>
        private string CurrentProjectStatus;
        /// <summary>
        /// Grid whose SearchDataCard is awaited after a save, a delete or a cancel to refresh it
        /// and return to it.
        /// </summary>
        private DataCardGridView ParentView;
        /// <summary>
        /// Checksum of the label texts as loaded or last saved; null for a new card, which
        /// PendingChangesToSave uses to ignore an all-blank form.
        /// </summary>
        private string Checksum;
        private string DataCardId;
        private string ProjectId;
        private bool HasImage;

        /// <summary>
        /// Set when a new image comes from a file, the scanner, a cut or the settings dialog; it is
        /// reported as an image change until a save clears it.
        /// </summary>
        private bool NewPicture = false;

        /// <summary>
        /// Set by LoadDetail; on save it makes the local and remote paths create a card with a
        /// fresh GUID instead of updating the loaded one.
        /// </summary>
        private bool NewDataCard = false;

        /// <summary>
        /// Labels of the project in display order, with Text holding the field values;
        /// PendingChangesToSave and the update methods copy the edited captions into it before
        /// checksumming and serializing.
        /// </summary>
        private List<DataItem> CurrentLabels;

        private DataCardDetailPage()
        {
            // Builds the XAML controls; no data is loaded until LoadDetail runs.
            InitializeComponent();
        }

        public void SetUserControlParent(DataCardGridView parentView)
        {
            this.dataCardGridView = parentView;
        }

        /// <summary>
        /// Resets the image, the field texts and the toggles, takes the selected row from
        /// currentPage and then loads from the local or remote source. With no selected row both
        /// ids stay empty and the method returns after the reset, leaving an empty editor. The
        /// returned task always yields null.
        /// </summary>
        public async Task<Object> LoadDetail(DataCardGridView parentView, List<Object> currentPage, string projectStatus, bool newDataCard = false)
        {
            ClearImageView();
            ClearTextFields();
            ClearDataCardProperties();
            this.ParentView = parentView;
            this.CurrentPage = currentPage;
            this.CurrentProjectStatus = projectStatus;
            String dataCardId = "";
            String projectId = "";
            Boolean hasImage = false;
            // The first row whose Selected is true wins; the ids stay "" if none is selected.
            GetSelectedRecord(ref dataCardId, ref projectId, ref hasImage);
            this.DataCardId = dataCardId;
            this.ProjectId = projectId;
            this.HasImage = hasImage;
            this.NewDataCard = newDataCard;
            // Runs before loading so that the crop toggle, the size radios and the settings button
            // are reset even when no card is found.
            InitEditor(hasImage);

            if (string.IsNullOrEmpty(dataCardId) & string.IsNullOrEmpty(projectId))
            {
                return await Task.FromResult<Object>(null).ConfigureAwait(true);
            }

            // "Local" and "Sincronizado" both read the local store; any other status, for example
            // "Remoto", goes to the API.
            if (projectStatus.Equals("Local", StringComparison.InvariantCultureIgnoreCase))
            {
                await LoadDetailFromLocalDataStore(dataCardId, projectId, newDataCard).ConfigureAwait(true);
            }
            else if (projectStatus.Equals("Sincronizado", StringComparison.InvariantCultureIgnoreCase))
            {
                await LoadDetailFromLocalDataStore(dataCardId, projectId, newDataCard).ConfigureAwait(true);
            }
            else
            {
                await LoadDetailFromRemoteAPIService(dataCardId, projectId, newDataCard).ConfigureAwait(true);
            }

            return await Task.FromResult<Object>(null).ConfigureAwait(true);
        }

        /// <summary>
        /// NewPicture is cleared so that an image picked for the previous card is not reported as a
        /// pending change for the next one.
        /// </summary>
        private void ClearDataCardProperties()
        {
            this.NewPicture = false;
            this.Dispatcher.Invoke(() =>
            {
                toggleFavorite.IsChecked = false;
                toggleReviewed.IsChecked = false;
            });
        }

        private void ClearImageView()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Clears both session bitmaps, so the crop and settings tools have no image until
                // ShowPrimaryImage stores one.
                SaveCurrentImages(null, null);
                DataCardImage.SetCurrentValue(Image.SourceProperty, null);
            });
        }

        /// <summary>
        /// Blanks the captions of the list already bound, so old values are not seen while the next
        /// card loads; the load later replaces the whole ItemsSource.
        /// </summary>
        private void ClearTextFields()
        {
            if (DetailedInformationList.ItemsSource != null)
            {
                var data = (List<DataCardDetail>)DetailedInformationList.ItemsSource;
                if (data != null)
                {
                    data.ForEach((item) =>
                    {
                        item.TextCaption = "";
                    });

                    this.Dispatcher.Invoke(() =>
                    {
                        DetailedInformationList.ItemsSource = data;
                    });
                }
            }
        }

        /// <summary>
        /// Fills the form from the API, or builds a blank form from the session project's labels
        /// when newDataCard is set. Both branches sort the labels, pair each one with a data item,
        /// bind the rows and show the image stored in LocalSession.
        /// </summary>
        private async Task LoadDetailFromRemoteAPIService(string dataCardId, string projectId, bool newDataCard)
        {
            this.Dispatcher.Invoke(() =>
            {
                pgbLoadImage.Visibility = Visibility.Visible;
            });
            if (newDataCard)
            {
                LocalSession.SetCurrentImageDetail(null);
                // A null checksum marks the card as unsaved, so an untouched blank form is not
                // treated as changed.
                this.Checksum = null;

                List<DataItem> labels = LocalSession.GetCurrentProject().Labels;
                List<DataItem> free_items = new List<DataItem>();
                // free_items starts empty, so this adds one empty-text item per label; each label
                // then finds exactly its own item below, provided label ids are unique.
                AgregateAndSortLabels(ref labels, ref free_items);
                List<DataCardDetail> list_new_fields = new List<DataCardDetail>();
                foreach (DataItem label in labels)
                {
                    DataCardDetail row = new DataCardDetail();
                    row.LabelId = label.LabelId;
                    row.LabelCaption = label.LabelText;
                    DataItem item = free_items.Single(o => o.LabelId == row.LabelId);
                    if (item != null) row.TextCaption = item.Text;
                    list_new_fields.Add(row);
                }
                CurrentLabels = labels;
                ShowDetailDataCard(list_new_fields);
                ShowPrimaryImage(false);
                // A new card shows both toggles as unset (null) rather than false.
                ShowDataCardProperties(null, null);
            }
            else
            {
                List<DataItem> data_fields = new List<DataItem>();
                if (!newDataCard)
                {
                    ApiDataCardPayload dcpayload = await aPIService.GetDataCardByIdAsync(projectId, dataCardId);

                    this.Checksum = dcpayload.Checksum;
                    if (dcpayload != null && dcpayload.Images != null && dcpayload.Images.Count > 0)
                    {
                        // Only the PRIMARY_IMAGE entry is shown; other image types in the payload
                        // are ignored.
                        LocalSession.SetCurrentImageDetail(GetPrimaryImage(dcpayload.Images));
                    }
                    else
                    {
                        LocalSession.SetCurrentImageDetail(null);
                    }
                    // Raw field values from the API; labels without a value get an empty item in
                    // AgregateAndSortLabels below.
                    data_fields = dcpayload.Data;
                    ShowDataCardProperties(dcpayload.Favorite, dcpayload.Reviewed);
                }
                else
                {
                    LocalSession.SetCurrentImageDetail(null);
                    this.Checksum = null;
                }

                List<DataItem> labels = LocalSession.GetCurrentProject().Labels;
                // labels comes back as a new list sorted by LabelOrder; data_fields is filled in
                // place.
                AgregateAndSortLabels(ref labels, ref data_fields);
                List<DataCardDetail> list = DataItemToDataCardDetail(labels, data_fields);
                CurrentLabels = labels;
                ShowDetailDataCard(list);
                ShowPrimaryImage(false);
            }
        }

        /// <summary>
        /// Local-store counterpart of the remote loader: the card comes from dataCardService, its
        /// Data column is JSON for a list of DataItem, and labels come from labelService for the
        /// project. Unlike the remote path it does not set the favorite and reviewed toggles.
        /// </summary>
        private async Task LoadDetailFromLocalDataStore(string dataCardId, string projectId, bool newDataCard)
        {
            this.Dispatcher.Invoke(() =>
            {
                pgbLoadImage.Visibility = Visibility.Visible;
            });
            var data_fields = new List<DataItem>();

            if (!newDataCard)
            {
                var dc = await dataCardService.GetDataCardFromId(dataCardId).ConfigureAwait(true);

                this.Checksum = dc.Checksum;
                if (dc != null && dc.ObjectStorages != null && dc.ObjectStorages.Count > 0)
                {
                    // Reads the image file behind the ObjectStorage record and wraps it as an API
                    // image payload, so ShowPrimaryImage treats both sources the same way.
                    LocalSession.SetCurrentImageDetail(GetPrimaryImage(dc.ObjectStorages));
                }
                else
                {
                    LocalSession.SetCurrentImageDetail(null);
                }
                // A null Data column is treated as no values, so every field starts blank.
                data_fields = dc.Data == null ? new List<DataItem>() : DeserializeDataItemList(dc.Data);
            }
            else
            {
                LocalSession.SetCurrentImageDetail(null);
                this.Checksum = null;
            }

            List<Label> labels = labelService.GetLabelsFromProjectId(projectId);
            AgregateAndSortLabels(ref labels, ref data_fields);
            List<DataCardDetail> list = LabelsToDataCardDetail(labels, data_fields);
            // The labels are converted to DataItem so the save and checksum code works on one type
            // for both sources.
            CurrentLabels = ConvertLabelsObject(labels);
            ShowDetailDataCard(list);
            ShowPrimaryImage(false);
        }

        /// <summary>
        /// Builds one display row per label, in label order. Each row gets the text of the first
        /// data item with exactly the same LabelId; labels with no matching item keep the row's
        /// default caption.
        /// </summary>
        private List<DataCardDetail> DataItemToDataCardDetail(List<DataItem> labels, List<DataItem> dataItem)
        {
            List<DataCardDetail> list_fields = new List<DataCardDetail>();

            foreach (DataItem label in labels)
            {
                DataCardDetail row = new DataCardDetail();
                row.LabelId = label.LabelId;
                row.LabelCaption = label.LabelText;

                DataItem item = dataItem.FirstOrDefault(u => u.LabelId == row.LabelId);

                if (item != null) row.TextCaption = item.Text;

                list_fields.Add(row);
            }

            return list_fields;
        }

        /// <summary>
        /// Same as DataItemToDataCardDetail for repository labels, except that LabelId is matched
        /// ignoring case.
        /// </summary>
        private List<DataCardDetail> LabelsToDataCardDetail(List<Label> labels, List<DataItem> dataItem)
        {
            List<DataCardDetail> list_fields = new List<DataCardDetail>();

            foreach (Label label in labels)
            {
                DataCardDetail row = new DataCardDetail();
                row.LabelId = label.LabelId;
                row.LabelCaption = label.Text;

                DataItem item = dataItem.FirstOrDefault(o => row.LabelId.Equals(o.LabelId, StringComparison.InvariantCultureIgnoreCase));

                if (item != null) row.TextCaption = item.Text;

                list_fields.Add(row);
            }

            return list_fields;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no labels; CurrentLabels then stays null
        /// and PendingChangesToSave reports no field changes.
        /// </summary>
        private List<DataItem> ConvertLabelsObject(List<Label> labels)
        {
            List<DataItem> data_items = null;
            if (labels == null || labels.Count == 0)
            {
                return data_items;
            }

            data_items = new List<DataItem>();
            labels.ForEach(o =>
            {
                DataItem di = new DataItem();
                di.LabelId = o.LabelId;
                di.LabelOrder = o.Order;
                di.LabelText = o.Text;
                di.Text = o.Text;
                data_items.Add(di);
            });
            return data_items;
        }

        /// <summary>
        /// Makes sure each label has a data item and returns the labels sorted by LabelOrder.
        /// Missing items are only added when the two counts differ: with labels A, B, C and one
        /// item for B, empty items for A and C are appended, giving three items. When the counts
        /// already match the list is taken as complete. The items are not sorted; callers match
        /// them by LabelId.
        /// </summary>
        private void AgregateAndSortLabels(ref List<DataItem> labels, ref List<DataItem> dataItem)
        {
            if (labels.Count != dataItem.Count)
            {
                foreach (var lbl in labels)
                {
                    if (!dataItem.Exists((DataItem item) => { return item != null && item.LabelId.Equals(lbl.LabelId); }))
                    {
                        var di = new DataItem
                        {
                            LabelId = lbl.LabelId,
                            LabelOrder = lbl.LabelOrder,
                            LabelText = lbl.LabelText,
                            Text = String.Empty
                        };
                        dataItem.Add(di);
                    }
                }
            }

            // The ref parameter is given a new sorted list; the caller's original list is left in
            // its old order.
            labels = labels.OrderBy(item => item.LabelOrder).ToList();
        }

        /// <summary>
        /// Overload for repository labels, matching LabelId ignoring case and sorting by Order; the
        /// rules are the same as for the DataItem overload.
        /// </summary>
        private void AgregateAndSortLabels(ref List<Label> labels, ref List<DataItem> dataItem)
        {
            if (labels.Count != dataItem.Count)
            {
                foreach (var lbl in labels)
                {
                    if (!dataItem.Exists((DataItem item) => { return item != null && item.LabelId.Equals(lbl.LabelId, StringComparison.InvariantCultureIgnoreCase); }))
                    {
                        var di = new DataItem
                        {
                            LabelId = lbl.LabelId,
                            LabelOrder = lbl.Order,
                            LabelText = lbl.Text,
                            Text = String.Empty
                        };
                        dataItem.Add(di);
                    }
                }
            }

            labels = labels.OrderBy(item => item.Order).ToList();
        }

        /// <summary>
        /// Reads the rows through dynamic, so each row only needs Selected, DataCardId, ProjectId
        /// and HasImage members, whether it is a grid object or one of the anonymous rows built by
        /// the navigation buttons.
        /// </summary>
        private void GetSelectedRecord(ref string dataCardId, ref string projectId, ref bool hasImage)
        {
            if (this.CurrentPage == null) return;

            for (int i = 0; i < this.CurrentPage.Count; i++)
            {
                var item = this.CurrentPage.ElementAt(i);

                if (item.Selected == true)
                {
                    dataCardId = item.DataCardId;
                    projectId = item.ProjectId;
                    hasImage = item.HasImage;
                    break;
                }
            }
        }

        /// <summary>
        /// Puts the image tools into their start state: crop off, no crop thumbnail, fitted size
        /// selected, and the settings button enabled only when there is an image.
        /// </summary>
        private void InitEditor(Boolean hasImage)
        {
            // Unchecking raises CutToggleButton_Unchecked, which removes any crop adorner still
            // attached.
            this.CutToggleButton.IsChecked = false;
            ImageThumbnail.Source = null;
            if (!hasImage)
            {
                // A row without an image must not show the previous card's image from the session.
                LocalSession.SetCurrentImageDetail(null);
            }
            this.OriginalSizeRadio.IsChecked = false;
            this.FittedSizeRadio.IsChecked = true;
            this.ImgSettingsButton.IsEnabled = hasImage;
        }

        private List<DataItem> DeserializeDataItemList(string data)
        {
            return JsonConvert.DeserializeObject<List<DataItem>>(data);
        }

        /// <summary>
        /// Returns the first image whose CardType is PRIMARY_IMAGE, ignoring case, or null when the
        /// list is null or has none.
        /// </summary>
        private ApiImageInfoPayload GetPrimaryImage(List<ApiImageInfoPayload> images)
        {
            if (images == null)
            {
                return null;
            }
            return images.Find((a) =>
            {
                return a.CardType.Equals("PRIMARY_IMAGE", StringComparison.InvariantCultureIgnoreCase);
            });
        }

        /// <summary>
        /// Finds the PRIMARY_IMAGE record, comparing FileType case-sensitively, and builds an API
        /// payload from it with the stored file read back as Base64. Returns null when there is no
        /// such record.
        /// </summary>
        private ApiImageInfoPayload GetPrimaryImage(ICollection<ObjectStorage> images)
        {
            if (images == null)
            {
                return null;
            }
            var image = images.FirstOrDefault((a) =>
            {
                return a.FileType.Equals("PRIMARY_IMAGE");
            });

            if (image != null)
            {
                SecurityEncodeDecode security = new SecurityEncodeDecode();
                String fb64 = security.GetBase64Photo(image.FileName, true);
                return new ApiImageInfoPayload
                {
                    FileSize = image.FileSize,
                    FileName = image.FileName,
                    FileFormat = image.FileFormat,
                    CardType = image.FileType,
                    FileBase64 = fb64,
                    Created = image.Created,
                    Updated = image.Updated
                };
            }

            return null;
        }

        private void ShowDataCardProperties(bool? isFavorite, bool? isReview)
        {
            this.Dispatcher.Invoke(() =>
            {
                toggleFavorite.IsChecked = isFavorite;
                toggleReviewed.IsChecked = isReview;
            });
        }

        private void ShowDetailDataCard(List<DataCardDetail> list)
        {
            this.Dispatcher.Invoke(() =>
            {
                DetailedInformationList.ItemsSource = list;
            });
        }

        /// <summary>
        /// Decodes the session image, stores it as REAL (full size) and CROP (as shown) and puts it
        /// on screen. In fitted mode an image larger than the panel is scaled down: for a 3000x2000
        /// image and a panel estimated at 1200x900 the width already exceeds 1200, so a resized
        /// copy is shown while REAL keeps the 3000x2000 clone. An image that fits either way is
        /// shown unchanged.
        /// </summary>
        private void ShowPrimaryImage(bool originalSize = true)
        {
            if (!originalSize)
            {
                // Keeps the radio buttons in step when a load or edit asks for fitted display.
                this.FittedSizeRadio.IsChecked = true;
            }

            if (LocalSession.GetCurrentImageDetail() == null)
            {
                SetNoDisplayImage();
                return;
            }

            ApiImageInfoPayload image = LocalSession.GetCurrentImageDetail();

            try
            {
                // A Base64 string that fails to decode is logged and shown as "no image" rather
                // than stopping the load.
                var array_image = Utilities.Base64ToArray(image.FileBase64);
                bitmapSource = Utilities.CreateImage(array_image, 0, 0);
            }
            catch (Exception ex)
            {
                log.Error("Primary Image is damaged", ex);
                SetNoDisplayImage();
                return;
            }

            if (!originalSize)
            {
                double estimated_width = 0;
                double estimated_height = 0;
                Utilities.EstimateGuiPanelSize(this.ScrollViewer, ref estimated_width, ref estimated_height);
                double originalWidth = bitmapSource.PixelWidth;
                double originalHeight = bitmapSource.PixelHeight;
                // Both sides must fit; if either one exceeds the panel the image is resized.
                if (originalWidth <= estimated_width & originalHeight <= estimated_height)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        SaveCurrentImages(bitmapSource, bitmapSource);
                        DataCardImage.SetCurrentValue(Image.SourceProperty, bitmapSource);
                    });
                }
                else
                {
                    // The clone is taken before bitmapSource is overwritten, so cropping and
                    // saving work from full resolution.
                    BitmapSource originalSource = bitmapSource.Clone();
                    bitmapSource = Utilities.ResizeBitmap(this.bitmapSource, estimated_width, estimated_height);
                    this.Dispatcher.Invoke(() =>
                    {
                        SaveCurrentImages(originalSource, bitmapSource);
                        DataCardImage.SetCurrentValue(Image.SourceProperty, bitmapSource);
                    });
                }
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    SaveCurrentImages(bitmapSource, bitmapSource);
                    DataCardImage.SetCurrentValue(Image.SourceProperty, bitmapSource);
                });
            }

            this.Dispatcher.Invoke(() =>
            {
                // Runs after the new source is set, because SetImageInfo reads the size from
                // DataCardImage.
                SetImageInfo();
                pgbLoadImage.Visibility = Visibility.Collapsed;
            });
        }

        private void SetNoDisplayImage()
        {
            this.Dispatcher.Invoke(() =>
            {
                SetImageInfo(false);
                SaveCurrentImages(null, null);
                DataCardImage.SetCurrentValue(Image.SourceProperty, null);
                pgbLoadImage.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// REAL is the full-size image that crop, settings and save read; CROP is the bitmap
        /// actually displayed.
        /// </summary>
        private void SaveCurrentImages(BitmapSource originalImage, BitmapSource resizeImage)
        {
            LocalSession.SetImage(SIZE_IMAGE.REAL, originalImage);
            LocalSession.SetImage(SIZE_IMAGE.CROP, resizeImage);
        }

        /// <summary>
        /// Computes the starting crop rectangle, centred on the displayed image and shaped by the
        /// CROP_RATIO constants. The width and height are reduced by their GCD to tell landscape
        /// from portrait. For an 800x600 image the GCD is 200, giving 4 and 3, so the landscape
        /// branch sizes the unit from the height. The unit is then reduced by GAP_PERCENTAGE,
        /// scaled to the ratio's width and height units and centred on (400, 300).
        /// </summary>
        private Rect SizeRectangleInterior()
        {
            if (this.DataCardImage == null)
            {
                return new Rect(
                    DataCardImage.ActualWidth * 0.2,
                    DataCardImage.ActualHeight * 0.2,
                    DataCardImage.ActualWidth * 0.60,
                    DataCardImage.ActualHeight * 0.60
             );
            }

            int orgWidth = (int)DataCardImage.ActualWidth;
            int orgHeight = (int)DataCardImage.ActualHeight;
            int centerWidth = orgWidth / 2;
            int centerHeight = orgHeight / 2;
            int x1 = orgWidth / (Utilities.GCD(orgWidth, orgHeight));
            int y1 = orgHeight / (Utilities.GCD(orgWidth, orgHeight));
            double basicWidth = 0;
            if (x1 >= y1)
            {
                // Landscape or square images take the unit from the height so the rectangle stays
                // within the height.
                basicWidth = orgHeight / Constants.CROP_RATIO_HEIGHT_UNITS;
            }
            else
            {
                basicWidth = orgWidth / Constants.CROP_RATIO_WIDTH_UNITS;
            }

            basicWidth = basicWidth - (basicWidth * Constants.GAP_PERCENTAGE);
            double newWidth = basicWidth * Constants.CROP_RATIO_WIDTH_UNITS;
            double newHeight = basicWidth * Constants.CROP_RATIO_HEIGHT_UNITS;
            double rectX = centerWidth - (newWidth / 2);
            double rectY = centerHeight - (newHeight / 2);
            return new Rect(rectX, rectY, newWidth, newHeight);
        }

        /// <summary>
        /// Does nothing if no adorner is attached; it also clears the crop preview thumbnail.
        /// </summary>
        private void RemoveCropFromImage()
        {
            if (frameworkElement_Image == null)
            {
                return;
            }
            AdornerLayer.GetAdornerLayer(frameworkElement_Image).Remove(croppingAdorner);
            frameworkElement_Image = null;
            ImageThumbnail.Source = null;
        }

        /// <summary>
        /// Attaches a new crop overlay to the displayed image. Any existing overlay is removed
        /// first, so only one stays on the layer. The overlay gets the rectangle in display
        /// coordinates and the full-size REAL bitmap for cutting.
        /// </summary>
        private void AddCropToImage()
        {
            if (LocalSession.GetCurrentImageDetail() == null)
            {
                // Without an image the toggle is switched back off, which calls AddRemoveFrame
                // again; with no adorner attached that call changes nothing.
                CutToggleButton.IsChecked = false;
                return;
            }

            if (frameworkElement_Image != null)
            {
                RemoveCropFromImage();
            }

            Rect clipRect = SizeRectangleInterior();
            BitmapSource source = LocalSession.GetImage(SIZE_IMAGE.REAL);
            var layer = AdornerLayer.GetAdornerLayer(DataCardImage);
            this.croppingAdorner = new CroppingAdorner(DataCardImage, clipRect, source)
            {
                Fill = GrayColorBrush(),
            };

            layer.Add(croppingAdorner);
            // Every move of the crop rectangle refreshes the thumbnail and the size text.
            croppingAdorner.CropChanged += CropChanged;
            this.rect = croppingAdorner._prCropMask;
            this.frameworkElement_Image = DataCardImage;
            RefreshCropImage();
        }

        /// <summary>
        /// Black at alpha 150 of 255 gives a semi-transparent mask over the area outside the crop.
        /// </summary>
        private Brush GrayColorBrush()
        {
            var c = Colors.Black;
            c.A = 150;
            _brOriginal = new SolidColorBrush(c);
            return _brOriginal;
        }

        /// <summary>
        /// Writes the displayed pixel size and, once a crop adorner exists, its rectangle to
        /// ClipRectangleInfoText. In fitted mode the size is that of the resized bitmap, not the
        /// original.
        /// </summary>
        private void SetImageInfo(bool imagePresent = true)
        {
            var sb = new System.Text.StringBuilder();
            if (imagePresent)
            {
                if (DataCardImage != null)
                {
                    var clippedImg = (BitmapSource)DataCardImage.GetValue(Image.SourceProperty);
                    if (clippedImg != null)
                    {
                        double width = clippedImg.PixelWidth;
                        double height = clippedImg.PixelHeight;
                        sb.Append("Tamaño de imagen:  (ancho=").Append(string.Format("{0:0.00}", width))
                            .Append(", alto=").Append(string.Format("{0:0.00}", height))
                            .Append(")").Append("\n");
                    }
                }

                if (croppingAdorner != null)
                {
                    Rect rect = croppingAdorner.ClippingRectangle;
                    sb.Append("Rectángulo de corte: (x=").Append(string.Format("{0:0.00}", rect.Left))
                        .Append(", y=").Append(string.Format("{0:0.00}", rect.Top))
                        .Append(", ancho=").Append(string.Format("{0:0.00}", rect.Width))
                        .Append(", alto=").Append(string.Format("{0:0.00}", rect.Height))
                        .Append(")");
                }

                ClipRectangleInfoText.Text = sb.ToString();
            }
            else
            {
                sb.Append("Registro sin imagen asociada").Append("\n");
                ClipRectangleInfoText.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Updates the info text and the preview of the current crop.
        /// </summary>
        private void RefreshCropImage()
        {
            if (croppingAdorner != null)
            {
                SetImageInfo();
                ImageThumbnail.Source = croppingAdorner.BpsCrop();
            }
            return;
        }

        /// <summary>
        /// Runs for both Checked and Unchecked and acts on the toggle's current state. The cut,
        /// undo and mask-size buttons are enabled only when an adorner really got attached, so they
        /// stay disabled when there is no image.
        /// </summary>
        private void AddRemoveFrame()
        {
            if (CutToggleButton.IsChecked == true)
            {
                AddCropToImage();
                if (this.frameworkElement_Image != null)
                {
                    this.CutButton.IsEnabled = true;
                    this.UndoCutButton.IsEnabled = true;
                    this.IncreaseCropMaskButton.IsEnabled = true;
                    this.DecreaseCropMaskButton.IsEnabled = true;
                }
            }
            else
            {
                if (this.frameworkElement_Image != null)
                {
                    RemoveCropFromImage();
                    this.CutButton.IsEnabled = false;
                    this.UndoCutButton.IsEnabled = false;
                    this.IncreaseCropMaskButton.IsEnabled = false;
                    this.DecreaseCropMaskButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the rows bound to DetailedInformationList, or null when nothing is
        /// bound or no labels are loaded. The copy is a new list, but its rows are the same objects
        /// the user is editing.
        /// </summary>
        private List<DataCardDetail> GetDataFields()
        {
            List<DataCardDetail> list_fields = null;
            ItemCollection ic = this.DetailedInformationList.Items;
            if (ic == null)
            {
                return list_fields;
            }
            if (ic.SourceCollection == null)
            {
                return list_fields;
            }
            if (CurrentLabels == null)
            {
                return list_fields;
            }
            return new List<DataCardDetail>(ic.SourceCollection as IEnumerable<DataCardDetail>);
        }

        /// <summary>
        /// Decides what a save would write. It first copies each edited caption into CurrentLabels,
        /// matching LabelId ignoring case. Fields count as changed when their checksum differs from
        /// the stored Checksum. An all-blank form with no stored checksum, as on a new card, counts
        /// as unchanged. The image counts as changed while NewPicture is set. The outputs are never
        /// reset to false when nothing changed, so callers pass them in as false.
        /// </summary>
        private void PendingChangesToSave(ref bool modifyFields, ref bool modifyImage)
        {
            List<DataCardDetail> list_fields = GetDataFields();
            if (list_fields == null)
            {
                modifyFields = false;
            }

            if (CurrentLabels != null)
            {
                CurrentLabels.ForEach(row =>
                {
                    var item = list_fields.Find((c) =>
                    {
                        return c.LabelId.Equals(row.LabelId, StringComparison.InvariantCultureIgnoreCase);
                    });

                    if (item != null)
                    {
                        row.Text = item.TextCaption;
                    }
                });

                // An untouched new card is not saved just because it exists.
                if (Utilities.DataListFieldsAreBlank(CurrentLabels) && this.Checksum == null)
                {
                    modifyFields = false;
                }
                else
                {
                    var nchecksum = Utilities.DataListCheckSum(CurrentLabels);
                    if (!nchecksum.Equals(this.Checksum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // check modification in data
                        modifyFields = true;
                    }
                }
            }
            else
            {
                modifyFields = false;
            }

            if (NewPicture)
            {
                modifyImage = true;
            }
        }

        /// <summary>
        /// Makes the given bytes the current image: it resets the editor with the image tools
        /// enabled, marks NewPicture and displays the image fitted to the panel. It is shared by
        /// the file, scanner and settings paths.
        /// </summary>
        private void LoadImageFromByteArray(byte[] bytes)
        {
            this.Dispatcher.Invoke(() =>
            {
                pgbLoadImage.Visibility = Visibility.Visible;
            });
            var fileb64 = Convert.ToBase64String(bytes);
            InitEditor(true);
            NewPicture = true;
            LocalSession.SetCurrentImageDetail(new ApiImageInfoPayload(fileb64));
            ShowPrimaryImage(false);
        }

        /// <summary>
        /// The guard skips clicks that leave the radio unchecked. The crop is removed before
        /// redrawing because its rectangle is in the coordinates of the current display size.
        /// </summary>
        private void FittedSizeRadio_Click(object sender, RoutedEventArgs e)
        {
            if (FittedSizeRadio.IsChecked != true)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                pgbLoadImage.Visibility = Visibility.Visible;
            });
            this.CutToggleButton.IsChecked = false;
            RemoveCropFromImage();
            ShowPrimaryImage(false);
        }

        /// <summary>
        /// Shows the image at full pixel size; as with fitted mode, any crop overlay is removed
        /// first.
        /// </summary>
        private void OriginalSizeRadio_Click(object sender, RoutedEventArgs e)
        {
            if (OriginalSizeRadio.IsChecked != true)
            {
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                pgbLoadImage.Visibility = Visibility.Visible;
            });
            this.CutToggleButton.IsChecked = false;
            RemoveCropFromImage();
            ShowPrimaryImage(true);
        }

        private void CutToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            AddRemoveFrame();
        }

        private void CutToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            AddRemoveFrame();
        }

        private void CropChanged(object sender, RoutedEventArgs rea)
        {
            RefreshCropImage();
        }

        /// <summary>
        /// Only JPEG files are offered; the file's bytes become the new unsaved image.
        /// </summary>
        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Filter = "Image Files|*.jpg;*.jpeg";
            ofd.Title = "Seleccione una imagen para mostrar";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                byte[] bytes = File.ReadAllBytes(ofd.FileName);
                LoadImageFromByteArray(bytes);
            }
            else
            {
                // Cancelling clears NewPicture, so an image loaded earlier and not yet saved stops
                // counting as a change.
                this.NewPicture = false;
            }
        }

        /// <summary>
        /// Asks WIA for a grayscale JPEG at maximum quality from any device type. The last three
        /// flags ask to always choose a device, to show the common UI and not to raise an error on
        /// cancel, so a cancelled scan returns null. Any other failure is only logged.
        /// </summary>
        private void BtnOpenWIA_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonDialog();
            try
            {
                ImageFile img = dialog.ShowAcquireImage(
                                    WiaDeviceType.UnspecifiedDeviceType,
                                    WiaImageIntent.GrayscaleIntent,
                                    WiaImageBias.MaximizeQuality,
                                    FormatID.wiaFormatJPEG,
                                    true,
                                    true,
                                    false);
                if (img != null)
                {
                    byte[] imageBytes = (byte[])img.FileData.BinaryData;

                    LoadImageFromByteArray(imageBytes);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// The mask-size buttons are enabled only while a crop adorner exists, so croppingAdorner
        /// is set when these run.
        /// </summary>
        private void DecreaseCropMaskButton_Click(object sender, RoutedEventArgs e)
        {
            this.croppingAdorner.HandleRepeatButton(RECT_MOVE_DIRECTION.DECREASE);
        }

        private void IncreaseCropMaskButton_Click(object sender, RoutedEventArgs e)
        {
            this.croppingAdorner.HandleRepeatButton(RECT_MOVE_DIRECTION.INCREASE);
        }

        /// <summary>
        /// Cuts from the full-size REAL image, not the displayed copy, and makes the result the new
        /// unsaved primary image. InitEditor switches the crop toggle off, which removes the
        /// overlay, before the cut image is shown fitted.
        /// </summary>
        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            if (croppingAdorner != null)
            {
                var croppedImage = croppingAdorner.GetCropImageFromRealSize();

                var fileb64 = Convert.ToBase64String(Utilities.BitmapSourceToByte(croppedImage));
                InitEditor(true);
                NewPicture = true;
                LocalSession.SetCurrentImageDetail(new ApiImageInfoPayload(fileb64));
                ShowPrimaryImage(false);
            }
            else
            {
                this.NewPicture = false;
            }
        }

        /// <summary>
        /// Moves the selection to the next row of the current page and reloads. For example, five
        /// rows with the third selected rebuild the page with the fourth selected. It does nothing
        /// on a page of one row or when the last row is already selected. If no row is selected,
        /// FindIndex gives -1 and the first row becomes selected.
        /// </summary>
        private async void NextRowButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentPage != null && this.CurrentPage.Count > 1)
            {
                if (CurrentPage.ElementAt(this.CurrentPage.Count - 1).Selected == true)
                {
                    return;
                }

                int currentIndex = CurrentPage.FindIndex(item => item.Selected == true);

                currentIndex++;

                // The page is rebuilt as anonymous objects with the same members, because
                // GetSelectedRecord only needs them through dynamic.
                List<Object> currentPage = new List<Object>();
                for (int i = 0; i < this.CurrentPage.Count; i++)
                {
                    if (currentIndex == i)
                    {
                        currentPage.Add(new
                        {
                            Selected = true,
                            DataCardId = CurrentPage.ElementAt(i).DataCardId,
                            ProjectId = CurrentPage.ElementAt(i).ProjectId,
                            HasImage = CurrentPage.ElementAt(i).HasImage
                        });
                    }
                    else
                    {
                        currentPage.Add(new
                        {
                            Selected = false,
                            DataCardId = CurrentPage.ElementAt(i).DataCardId,
                            ProjectId = CurrentPage.ElementAt(i).ProjectId,
                            HasImage = CurrentPage.ElementAt(i).HasImage
                        });
                    }
                }

                // No newDataCard argument is passed, so navigation always loads existing cards.
                await LoadDetail(this.ParentView, currentPage, this.CurrentProjectStatus).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Mirror of NextRowButton_Click: with the third of five rows selected, the second becomes
        /// selected; nothing happens when the first row is already selected.
        /// </summary>
        private async void BackRowButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentPage != null && this.CurrentPage.Count > 0)
            {
                if (CurrentPage.ElementAt(0).Selected == true)
                {
                    return;
                }

                int currentIndex = CurrentPage.FindIndex(item => item.Selected == true);

                currentIndex--;

                List<Object> currentPage = new List<Object>();
                for (int i = 0; i < this.CurrentPage.Count; i++)
                {
                    if (currentIndex == i)
                    {
                        currentPage.Add(new
                        {
                            Selected = true,
                            DataCardId = CurrentPage.ElementAt(i).DataCardId,
                            ProjectId = CurrentPage.ElementAt(i).ProjectId,
                            HasImage = CurrentPage.ElementAt(i).HasImage
                        });
                    }
                    else
                    {
                        currentPage.Add(new
                        {
                            Selected = false,
                            DataCardId = CurrentPage.ElementAt(i).DataCardId,
                            ProjectId = CurrentPage.ElementAt(i).ProjectId,
                            HasImage = CurrentPage.ElementAt(i).HasImage
                        });
                    }
                }

                await LoadDetail(this.ParentView, currentPage, this.CurrentProjectStatus).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only acts for a row loaded with an image and for "Remoto" or "Sincronizado" projects;
        /// for "Local" it does nothing. After the user confirms, it deletes the image through the
        /// API and refreshes the grid.
        /// </summary>
        private async void DeleteImage_Click(object sender, RoutedEventArgs e)
        {
            if (!HasImage)
            {
                return;
            }
            if (this.CurrentProjectStatus.Equals("Remoto", StringComparison.InvariantCultureIgnoreCase)
                || this.CurrentProjectStatus.Equals("Sincronizado", StringComparison.InvariantCultureIgnoreCase))
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show(dataCardGridView.MainWindow, "¿Desea eliminar la imagen?",
                    "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    await aPIService.DeleteDataCardImageAsync(this.ProjectId, this.DataCardId).ConfigureAwait(true);
                    await this.ParentView.SearchDataCard().ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Saves only when PendingChangesToSave finds a field or image change; save errors are
        /// logged, not shown.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Boolean modifyFields = false;
            Boolean modifyImage = false;

            PendingChangesToSave(ref modifyFields, ref modifyImage);

            if (modifyFields | modifyImage)
            {
                try
                {
                    await SaveCurrentRow(modifyFields, modifyImage).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// With pending changes: Yes saves, and the save refreshes the grid itself; No drops the
        /// edits and returns to the grid; Cancel stays on the page. Without changes it goes
        /// straight back to the grid.
        /// </summary>
        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            bool modifyFields = false;
            bool modifyImage = false;

            PendingChangesToSave(ref modifyFields, ref modifyImage);

            if (modifyFields | modifyImage)
            {
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(null,
                    "Existen cambios sin guardar, ¿Guardar antes de salir?",
                    "FenleBex", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    await SaveCurrentRow(modifyFields, modifyImage).ConfigureAwait(true);
                }
                else if (result == MessageBoxResult.No)
                {
                    await this.ParentView.SearchDataCard().ConfigureAwait(true);
                }
            }
            else
            {
                await this.ParentView.SearchDataCard().ConfigureAwait(true);
            }

            return;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hands the full-size image to the settings dialog through a temporary file. If the dialog
        /// ends with OK, the edited file becomes the new unsaved image. The temporary file is
        /// deleted after the dialog closes, whatever the result.
        /// </summary>
        private void ImgSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ImageUtil.SaveTempImage(LocalSession.GetImage(SIZE_IMAGE.REAL));
            var ImageSettingsDialog = new ImageSettingsDialog() { Owner = (this.dataCardGridView.MainWindow as Window) };
            ImageSettingsDialog.ShowDialog();

            if (ImageSettingsDialog.DialogResult == true)
            {
                var sourceImage = ImageUtil.GetBytesFromTempImage();
                LoadImageFromByteArray(sourceImage);
            }
            ImageUtil.DeleteTempImage();
        }

        /// <summary>
        /// "Local" and "Sincronizado" save to the local store, matching where they are loaded from;
        /// all other statuses save through the API.
        /// </summary>
        private async Task SaveCurrentRow(bool ModifyFields, bool ModifyImage)
        {
            if (this.CurrentProjectStatus.Equals("Local", StringComparison.InvariantCultureIgnoreCase)
                          || this.CurrentProjectStatus.Equals("Sincronizado", StringComparison.InvariantCultureIgnoreCase))
            {
                await UpdateDataCardLocal(ModifyFields, ModifyImage).ConfigureAwait(true);
            }
            else
            {
                await UpdateDataCardRemote(ModifyFields, ModifyImage).ConfigureAwait(true);
            }
            return;
        }

        /// <summary>
        /// Writes to the local store. It serializes the label texts, saves any new image file named
        /// after the card id, then creates or updates the DataCard row and refreshes the grid. For
        /// a new card a GUID is made first, because the photo file is named after it.
        /// </summary>
        private async Task UpdateDataCardLocal(bool ModifyFields, bool ModifyImage)
        {
            Int64 fileSize = 0;
            String fileName = "";
            String fileFormat = "";

            // Serialized up front so that an image-only save still has the current field values.
            var data_fields = Utilities.SerializeList(CurrentLabels);

            if (ModifyFields)
            {
                var lfields = GetDataFields();
                if (lfields != null)
                {
                    CurrentLabels.ForEach(row =>
                    {
                        var item = lfields.Find((c) =>
                        {
                            return c.LabelId.Equals(row.LabelId, StringComparison.InvariantCultureIgnoreCase);
                        });

                        if (item != null)
                        {
                            if (!row.Text.Equals(item.TextCaption, StringComparison.InvariantCultureIgnoreCase))
                            {
                                row.Text = item.TextCaption;
                            }
                        }
                    });
                    data_fields = Utilities.SerializeList(CurrentLabels);
                    // Storing the new checksum makes the next PendingChangesToSave see these
                    // values as saved.
                    this.Checksum = Utilities.DataListCheckSum(CurrentLabels); // reset checksum value;
                }
            }

            if (NewDataCard)
            {
                DataCardId = Utilities.GenerateGUID();
            }

            if (ModifyImage)
            {
                if (LocalSession.GetImage(SIZE_IMAGE.REAL) != null)
                {
                    var savedImage = LocalSession.GetImage(SIZE_IMAGE.REAL);

                    IMAGE_FORMAT format = IMAGE_FORMAT.JPEG;
                    SecurityEncodeDecode security = new SecurityEncodeDecode();
                    // SavePhoto returns the file size, name and format through the ref arguments;
                    // only a successful write clears NewPicture.
                    if (security.SavePhoto(savedImage, DataCardId, format, ref fileSize, ref fileName, ref fileFormat))
                    {
                        this.NewPicture = false;
                    }
                }
            }

            if (ModifyFields | ModifyImage)
            {
                DataCard dc = null;
                FenleBex.Repository.Project pr = null;

                if (NewDataCard)
                {
                    dc = new DataCard
                    {
                        CardId = DataCardId,
                        Created = DateTime.Now
                    };
                    // A new card is saved together with its project record so the store can link
                    // them.
                    pr = projectService.GetProjectByProjectId(this.ProjectId);
                }
                else
                {
                    dc = await dataCardService.GetDataCardFromId(DataCardId).ConfigureAwait(true);
                    dc.Updated = DateTime.Now;
                }

                if (ModifyFields)
                {
                    // Checksum and Data are only overwritten when fields changed, so an image-only
                    // save keeps the stored values.
                    dc.Checksum = this.Checksum;
                    dc.Data = data_fields;
                }

                ObjectStorage storage = null;
                if (ModifyImage)
                {
                    // Tagged PRIMARY_IMAGE so the local loader's GetPrimaryImage finds it.
                    storage = new ObjectStorage
                    {
                        FileSize = fileSize,
                        FileName = fileName,
                        FileFormat = fileFormat,
                        FileType = "PRIMARY_IMAGE",
                        DataCard = dc,
                        Created = DateTime.Now
                    };
                }

                if (NewDataCard)
                {
                    await dataCardService.SaveDataCard(dc, pr, storage).ConfigureAwait(true);
                }
                else
                {
                    await dataCardService.UpdateDataCard(dc, storage).ConfigureAwait(true);
                }

                await this.ParentView.SearchDataCard().ConfigureAwait(true);
            }
            return;
        }

        /// <summary>
        /// Remote save: starts from a new payload with a fresh GUID or from the card freshly
        /// fetched from the API, so untouched server fields are sent back unchanged. It applies
        /// field and image changes, uploads the card and refreshes the grid.
        /// </summary>
        private async Task UpdateDataCardRemote(bool ModifyFields, bool ModifyImage)
        {
            Int64 fileSize = 0;
            String fileName = "";
            String fileFormat = "";
            String data_fields = Utilities.SerializeList(CurrentLabels);
            String filebase64 = null;

            ApiDataCardPayload dc = null;

            if (NewDataCard)
            {
                dc = new ApiDataCardPayload(this.ProjectId, Utilities.GenerateGUID());
            }
            else
            {
                dc = await aPIService.GetDataCardByIdAsync(this.ProjectId, this.DataCardId).ConfigureAwait(true);
            }

            if (ModifyFields)
            {
                var list_fields = GetDataFields();
                if (list_fields != null)
                {
                    CurrentLabels.ForEach(row =>
                    {
                        var item = list_fields.FirstOrDefault((c) =>
                        {
                            return c.LabelId.Equals(row.LabelId, StringComparison.InvariantCultureIgnoreCase);
                        });

                        if (item != null)
                        {
                            // Rows with a null Text are skipped here; PendingChangesToSave has
                            // normally copied the caption already.
                            if (row.Text != null)
                            {
                                if (!row.Text.Equals(item.TextCaption, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    row.Text = item.TextCaption;
                                }
                            }
                        }
                    });

                    data_fields = Utilities.SerializeList(CurrentLabels);
                    this.Checksum = Utilities.DataListCheckSum(CurrentLabels); // reset checksum value;
                    // The serialize and deserialize round trip gives the payload its own copy of
                    // the label list instead of CurrentLabels itself.
                    List<DataItem> di = Utilities.DeserializeDataItemList(data_fields);
                    dc.Data = di;
                }
            }

            ApiImageInfoPayload primaryImage = new ApiImageInfoPayload();
            if (ModifyImage && LocalSession.GetImage(SIZE_IMAGE.REAL) != null)
            {
                var savedImage = LocalSession.GetImage(SIZE_IMAGE.REAL);

                IMAGE_FORMAT format = IMAGE_FORMAT.JPEG;
                SecurityEncodeDecode security = new SecurityEncodeDecode();
                // Along with the file details, the saved image comes back as Base64 in filebase64
                // for the upload.
                if (security.SaveRemotePhoto(savedImage, dc.DataCardId, format, ref fileSize, ref fileName, ref fileFormat, ref filebase64))
                {
                    this.NewPicture = false;
                }

                primaryImage.CardType = "PRIMARY_IMAGE";
                primaryImage.FileBase64 = filebase64;
                primaryImage.FileFormat = fileFormat;
                primaryImage.FileName = fileName;
                primaryImage.FileSize = fileSize;
                primaryImage.Updated = DateTime.Now;
                if (dc.Images != null)
                {
                    var currentImage = dc.Images.FirstOrDefault((item) =>
                    {
                        return "PRIMARY_IMAGE".Equals(item.CardType, StringComparison.InvariantCultureIgnoreCase);
                    });
                    // An existing PRIMARY_IMAGE entry is replaced rather than duplicated; Created
                    // is only stamped when the card had no primary image before.
                    if (currentImage == null)
                    {
                        primaryImage.Created = DateTime.Now;
                        dc.Images.Add(primaryImage);
                    }
                    else
                    {
                        dc.Images.Remove(currentImage);
                        dc.Images.Add(primaryImage);
                    }
                }
                else
                {
                    dc.Images = new List<ApiImageInfoPayload>();
                    primaryImage.Created = DateTime.Now;
                    dc.Images.Add(primaryImage);
                }
            }

            if (ModifyFields | ModifyImage)
            {
                await aPIService.UploadDataCardAsync(dc).ConfigureAwait(true);
                await this.ParentView.SearchDataCard().ConfigureAwait(true);
            }
            return;
        }

        /// <summary>
        /// Each time the page becomes visible it asks the API for the user's roles; the
        /// delete-image button is shown only when IsUserOrAdminRole accepts them.
        /// </summary>
        private async void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((Boolean)e.NewValue) == false)
            {
                return;
            }

            var roles = await aPIService.GetRolesByUser().ConfigureAwait(true);
            bool result = await Utilities.IsUserOrAdminRole(roles).ConfigureAwait(true);
            if (result)
            {
                this.DeleteImage.Visibility = Visibility.Visible;
            }
            else
            {
                this.DeleteImage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the new reviewed state straight to the API, whatever the project status; an
        /// indeterminate (null) state is ignored.
        /// </summary>
        private async void toggleReviewed_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;

            var currentStatus = toggleButton.IsChecked;

            if (!currentStatus.HasValue)
            {
                return;
            }

            await this.aPIService.SetReviewDataCardAsync(this.ProjectId, this.DataCardId, currentStatus.Value).ConfigureAwait(true);
        }

        /// <summary>
        /// Same as toggleReviewed_Click for the favorite flag: the new state is sent at once and a
        /// null state is ignored.
        /// </summary>
        private async void toggleFavorite_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;

            var currentStatus = toggleButton.IsChecked;

            if (!currentStatus.HasValue)
            {
                return;
            }

            await this.aPIService.SetFavoriteDataCardAsync(this.ProjectId, this.DataCardId, currentStatus.Value).ConfigureAwait(true);
        }
    }
}
