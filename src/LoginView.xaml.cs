/*
 * Signs a user in from this window: the typed email and password go to the API service, and the
 * HttpCode of the returned LoggedUser picks the path. On code -2 the credentials are checked
 * against the local user store instead. When sign-in succeeds, the credentials are saved locally,
 * the user is recorded in LocalSession, and the persisted login is kept or removed according to
 * the remember box. Every branch sets LocalSession's local-authentication flag, which MainWindow
 * reads later. A successful sign-in swaps this window for a new MainWindow, and on load a
 * persisted login pre-fills the form.
 */
using FenleBex.Dto;
using FenleBex.Service;
using FenleBex.Util;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace FenleBex
{
    using System;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Xceed.Wpf.Toolkit;
    using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

    public partial class LoginView : Window
    {
        private  static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each LoginView builds its own service instances, so nothing is shared with other windows
        /// through these fields.
        /// </summary>
        private readonly IAPIService apiService = new APIService();
        private readonly IUserService userService = new UserService();

        public LoginView()
        {
            this.InitializeComponent();
            Utilities.CheckUpdates();
            this.VersionInfoLabel.Content = Utilities.GetEnvironmentAndVersion();
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // ConfigureAwait(true) resumes on the UI thread, which Login needs because it touches
            // controls and opens windows.
            await this.Login().ConfigureAwait(true);
        }

        private async void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
                if (e.Key == Key.Return)
                {
                    // Marks the key as consumed so handlers further along the routed event don't
                    // act on the same Return press.
                    e.Handled = true;
                    await Login();
                }
            
        }

        private async Task Login()
        {
            // Stays false unless the 200 branch runs, or the -2 branch finds a local match, so
            // only those two paths open MainWindow.
            bool signInUser = false;

            // IsChecked is a nullable bool, so an indeterminate or null box counts as not
            // remembered.
            bool rememberme = this.CheckRemember.IsChecked.GetValueOrDefault();
            string email = this.TxtUser.Text;
            string password = this.TxtPassword.Password;

            try
            {
                // The finally block restores the arrow cursor even when SignInAsync throws, and
                // the exception then escapes to the async void event handler.
                this.Cursor = Cursors.Wait;

                LoggedUser response = await this.apiService.SignInAsync(email, password).ConfigureAwait(true);
                switch (response.HttpCode)
                {
                    case -1:
                        MessageBox.Show(this, response.Message, "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LocalSession.SetIsLocalAuthentication(false);
                        break;
                    case -2:
                        // The local check uses the email and password carried in the response, not
                        // the text box values.
                        signInUser =this.LoginLocalStorage(response);
                        if (!signInUser)
                        {
                            MessageBox.Show(this, "Error de validación, verifica usuario y contraseña", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                            LocalSession.SetIsLocalAuthentication(false);
                            break;
                        }
                        // A local match saves the credentials the same way as an online sign-in,
                        // but marks the session as locally authenticated.
                        this.UpdateLocalStorage(response, rememberme);
                        LocalSession.SetIsLocalAuthentication(true);
                        break;
                    case 200:
                        this.UpdateLocalStorage(response, rememberme);
                        signInUser = true;
                        LocalSession.SetIsLocalAuthentication(false);
                        break;
                    default:
                        MessageBox.Show(this, response.Message, "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                        LocalSession.SetIsLocalAuthentication(false);
                        break;
                }

                if (signInUser)
                {
                    MainWindow mainWindow = new MainWindow();
                    // The new window becomes Application.Current.MainWindow before this one
                    // closes, so closing the login window is not closing the application's main
                    // window.
                    Application.Current.MainWindow = mainWindow;
                    this.Close();
                    mainWindow.Show();
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }

            await Task.FromResult<object>(null).ConfigureAwait(true);
        }

        /// <summary>
        /// Actualiza los datos del usuario loggeado en local
        /// </summary>
        private void UpdateLocalStorage(LoggedUser response, bool rememberme)
        {
            this.userService.Save(response.Email, response.Password);
            LocalSession.AddCurrentUser(response);

            if (rememberme)
            {
                // The persisted response is what Window_Loaded reads back the next time the window
                // opens.
                LocalSession.PersistLoginResponse(response);
            }
            else
            {
                LocalSession.RemoveLoginResponsePersisted();
            }
        }

        private bool LoginLocalStorage(LoggedUser response)
        {
            return this.userService.UserExists(response.Email, response.Password);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoggedUser loginResponse = LocalSession.RetrieveLoginResponsePersisted();

            if (loginResponse != null)
            {
                log.Debug("Login Response : "+loginResponse.Email);
                this.TxtUser.Text = loginResponse.Email;
                try
                {
                    this.CheckRemember.IsChecked = true;
                    // The check box is set before decrypting, so if Decrypt throws, the box stays
                    // checked, the password stays empty and the error is only logged.
                    this.TxtPassword.Password = SecurityEncodeDecode.Decrypt(loginResponse.Password);
                }
                catch (Exception exp)
                {
                    log.Error(exp.Message);
                }
            }
        }
    }
}
