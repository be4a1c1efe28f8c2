using log4net;
using FenleBex.Dto;
using FenleBex.Service;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace FenleBex.View
{
    /// <summary>
    /// Interaction logic for UserAccountDialog.xaml: creates an administrator account, or a capture
    /// (guest) account with its access type.
    /// </summary>
    public partial class UserAccountDialog : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IAPIService aPIService = new APIService();

        public UserAccountDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The access type applies only to capture accounts. The XAML sets the selection before
        /// pnlAccess exists, hence the null check.
        /// </summary>
        private void cboAccountType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (pnlAccess == null)
            {
                return;
            }
            pnlAccess.Visibility = cboAccountType.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the new account and shows the answer. The password is shown only when the API did
        /// not mail it; the dialog closes on success.
        /// </summary>
        private async void cmdCreate_Click(object sender, RoutedEventArgs e)
        {
            string email = txtEmail.Text.Trim();
            if (string.IsNullOrEmpty(email))
            {
                MessageBox.Show(this, "Ingresa el correo electrónico de la cuenta", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            bool isGuest = cboAccountType.SelectedIndex == 1;
            AllRoles accountType = isGuest ? AllRoles.ROLE_GUEST : AllRoles.ROLE_USER;
            string accessAllowedType = isGuest ? (cboAccess.SelectedIndex == 1 ? "FOR_ALL" : "FOR_OWNER") : null;

            cmdCreate.IsEnabled = false;
            try
            {
                CreateAccountResource answer = await aPIService.CreateAccountAsync(email, accountType, accessAllowedType).ConfigureAwait(true);
                if (answer != null && answer.Success)
                {
                    string message = "Se creó la cuenta " + (answer.Account ?? email);
                    if (!answer.MessageSentByMail)
                    {
                        message += Environment.NewLine + "Contraseña: " + answer.PlainPassword;
                    }
                    MessageBox.Show(this, message, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                    DialogResult = true;
                    return;
                }
                MessageBox.Show(this, answer?.Message ?? "No fue posible crear la cuenta", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(this, "Ocurrió un error al crear la cuenta.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            cmdCreate.IsEnabled = true;
        }
    }
}
