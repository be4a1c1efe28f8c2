/*
 * Lets the user pick one of a project's labels and send email invitations for the rows selected on
 * a data-card list page. On load the combo box is filled with a placeholder followed by the
 * project's labels in order. Closing the drop-down enables the send button and stores the chosen
 * label id, which the click handler reads. Sending fetches the selected rows for that label, keeps
 * those with a value, asks for confirmation, calls the capture service, reports the result and
 * closes.
 */
using log4net;
using Microsoft.Win32;
using NuGet;
using FenleBex.Dto;
using FenleBex.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace FenleBex.View
{
    /// <summary>
    /// Lógica de interacción para SendInvitationDialog.xaml.
    /// </summary>
    public partial class SendInvitationDialog : Window
    {
        /// <summary>
        /// Placeholder text for the first combo item; the drop-down handler compares item text
        /// against it, ignoring case, to tell the placeholder from a real label.
        /// </summary>
        const string SELECT_TEXT_VALUE = "Seleccionar";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAPIService apiService = new APIService();
        private readonly ICaptureService captureService = new CaptureService();
        private ProjectDetail SelectedProject;
        private DataCardListPage DataCardListPage;
        /// <summary>
        /// Null until a non-placeholder item is chosen, and the click handler returns while it is
        /// null; picking the placeholder again disables the button but keeps the previous id.
        /// </summary>
        private string SelectedLabelId;

        public SendInvitationDialog(ProjectDetail projectDetail, DataCardListPage dataCardListPage)
        {
            InitializeComponent();

            this.SelectedProject = projectDetail;
            this.DataCardListPage = dataCardListPage;
        }
        /// <summary>
        /// Establece los labels en el ComboBox.
        /// </summary>
        /// <param name="projectDetail">Detalle del proyecto.</param>
        /// <returns>No retorna valor.</returns>
        private async Task SetComboLabelFields(ProjectDetail projectDetail)
        {
            if (projectDetail != null)
            {
                if (projectDetail.Labels != null)
                {
                    // Clearing first keeps repeated loads from duplicating items; the
                    // placeholder's key is empty.
                    cmbLabelFields.Items.Clear();
                    cmbLabelFields.Items.Add(new KeyValuePair<string, string>(string.Empty, SELECT_TEXT_VALUE));
                    // Items follow LabelOrder, so labels with orders 2 and 1 appear as the order-1
                    // label and then the order-2 label, after the placeholder.
                    List<DataItem> labels = projectDetail.Labels.OrderBy(x => x.LabelOrder).ToList();
                    labels.ForEach(item =>
                    {
                        cmbLabelFields.Items.Add(new KeyValuePair<string, string>(item.LabelId, item.LabelText));
                    });
                    cmbLabelFields.SelectedIndex = 0;
                }
            }
            // Nothing here is asynchronous, so the method ends by awaiting an already completed
            // task.
            await Task.FromResult<object>(null).ConfigureAwait(true);
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await this.SetComboLabelFields(SelectedProject).ConfigureAwait(true);
        }

        private void cmbLabelFields_DropDownClosed(object sender, EventArgs e)
        {
            if (cmbLabelFields.SelectedItem != null)
            {
                var selectedKeyValue = (KeyValuePair<string, string>)cmbLabelFields.SelectedItem;
                // The display text is checked, not the key.
                if (!selectedKeyValue.Value.Equals(SELECT_TEXT_VALUE, StringComparison.InvariantCultureIgnoreCase))
                {
                    btnSendEmail.IsEnabled = true;
                    // An empty key becomes null, so sending stops at its first check.
                    SelectedLabelId = string.IsNullOrEmpty(selectedKeyValue.Key) ? null : selectedKeyValue.Key;
                }
                else
                {
                    btnSendEmail.IsEnabled = false;
                }
            }
        }

        private async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLabelId == null) return;

            var dataCards = await this.DataCardListPage.GetSelectedRows(SelectedLabelId).ConfigureAwait(true);

            // With no rows the dialog just stays open.
            if (dataCards == null || dataCards.Count == 0) return;

            if (Xceed.Wpf.Toolkit.MessageBox.Show(this, "¿Continuar con el envío?", "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            log.Debug("Se envían invitaciones por correo electrónico");

            var selfCaptureList = new SelfCaptureList();
            var projectId = this.SelectedProject.ProjectId;
            foreach (var item in dataCards)
            {
                // Each entry pairs a data card id with an email; entries with a null or empty
                // email are left out.
                if (item.Value != null && !item.Value.IsEmpty())
                {
                    var selfCapture = new SelfCapture
                    {
                        ProjectId = projectId,
                        DataCardId = item.Key,
                        Email = item.Value,
                        TypeInvite = "EMAIL" // Capturar por email
                    };

                    selfCaptureList.DataCards.Add(selfCapture);
                }
            }

            // The wording depends on how many rows were selected, so three selected rows without
            // email get the plural message.
            string textMessage = dataCards.Count == 1 ? "El registro seleccionado no cuentan con correo electrónico" : "Los registros seleccionados no cuentan con correo electrónico";
            if (selfCaptureList.DataCards.IsEmpty())
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, textMessage, "FenleBex", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }
            else
            {
                // ConfigureAwait(true) resumes on the UI thread, so the message box and Close run
                // on the dispatcher.
                await this.captureService.CreateInvitationAsync(selfCaptureList).ConfigureAwait(true);

                // Again based on selected rows, so two rows with only one email still produce the
                // plural message.
                textMessage = dataCards.Count == 1 ? "La invitación se envió satisfactoriamente" : "Se enviaron las invitaciones satisfactoriamente";
                Xceed.Wpf.Toolkit.MessageBox.Show(this, textMessage, "FenleBex", MessageBoxButton.OK, MessageBoxImage.Information);

                this.Close();
            }
        }
    }
}
