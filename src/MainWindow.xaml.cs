/*
 * Hosts the main shell: a side menu whose selected item's Name decides which view control fills
 * pnlMainContent, and each view receives this window. When the window becomes visible and
 * LocalSession has a current user, it fetches that user's roles and shows or hides menu entries.
 * It then shows the user's email and opens the projects view. Closing from the frame or from the
 * quit button goes through one Yes/No prompt that invalidates the session and shuts the
 * application down. SetGalleryView and SetCurrentProjectName let code that holds this window drive
 * it.
 */
using Gat.Controls;
using FenleBex.Service;
using FenleBex.Util;
using FenleBex.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace FenleBex
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used here only to fetch the current user's roles when the window becomes visible.
        /// </summary>
        private readonly IAPIService aPIService = new APIService();

        public MainWindow()
        {
            InitializeComponent();
            // With no arguments, XmlConfigurator reads the log4net section of the application
            // configuration, and this runs on each MainWindow construction.
            log4net.Config.XmlConfigurator.Configure();
        }

        public void SetGalleryView()
        {
            // Selecting lvwRecords raises lvwMenu_SelectionChanged, which loads DataCardGridView;
            // if lvwRecords is already selected, no change event fires and the panel is left as it
            // is.
            lvwMenu.SelectedItem = lvwRecords;
        }

        /// <summary>
        /// Shows the name of the session's current project in the top bar; "" clears it.
        /// </summary>
        public void SetCurrentProjectName(string name)
        {
            lblCurrentProject.Content = name;
        }

        /// <summary>
        /// Closing the window by its frame or by Salir asks once; answering No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            QuitApplication(e);
        }

        /// <summary>
        /// e is the window's close, which No cancels; the session is invalidated before shutdown.
        /// </summary>
        private void QuitApplication(CancelEventArgs e = null)
        {
            if (MessageBox.Show(this, "¿Salir de la aplicación?", "FenleBex", MessageBoxButton.YesNo, MessageBoxImage.Question)== MessageBoxResult.Yes)
            {
                log.Debug("Se envía señal de apagado.");
                // The session is invalidated before Shutdown, while the application is still
                // running.
                LocalSession.InvalidateSession();
                Application.Current.Shutdown();
            }
            else if (e != null)
            {
                // cmdQuit_Click calls Close, which also raises Window_Closing, so both routes
                // arrive here with e set and a No keeps the window open.
                e.Cancel = true;
            }
        }

        private void cmdOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            cmdCloseMenu.Visibility = Visibility.Visible;
            // The open and close buttons swap visibility, so only one of them is shown at a time.
            cmdOpenMenu.Visibility = Visibility.Collapsed;
        }

        private void cmdCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            cmdCloseMenu.Visibility = Visibility.Collapsed;
            cmdOpenMenu.Visibility = Visibility.Visible;
        }

        private void lvwMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The panel is cleared first, so a selection that is not a ListViewItem, such as a
            // cleared selection, leaves it empty.
            pnlMainContent.Children.Clear();
            if (((ListView)sender).SelectedItem is ListViewItem)
            {
                // The item's Name is the key that SwitchView matches against.
                string lvwSelected = ((ListViewItem)((ListView)sender).SelectedItem).Name;
                SwitchView(lvwSelected);
            }
        }

        private void SwitchView(string listViewItemName)
        {
            UserControl viewToSwitch = null;

            // Each case builds a fresh view, so returning to a menu entry recreates its view
            // instead of reusing the old one.
            switch (listViewItemName)
            {
                case "lvwProjects":
                    viewToSwitch = new ProjectControlView(this);
                    break;
                case "lvwRecords":
                    viewToSwitch = new DataCardGridView(this);
                    break;
                case "lvwCloudPrint":
                    viewToSwitch = new SendPrintView(this);
                    break;
                case "lvwCloudSelf":
                    viewToSwitch = new SendInvitationView(this);
                    break;
                case "lvwSecurity":
                    viewToSwitch = new ACLView(this);
                    break;
            }

            // Cleared again because Window_IsVisibleChanged calls SwitchView directly, without
            // going through the selection handler.
            pnlMainContent.Children.Clear();
            pnlMainContent.Children.Add(viewToSwitch);
        }

        private async void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler runs on both show and hide, and only a change to visible goes further.
            if (!((bool)(e.NewValue)))
            {
                return;
            }
            // Without a current user, the menu keeps the visibility set in XAML and no view is
            // loaded.
            if (LocalSession.GetCurrentUser() == null)
            {
                return;
            }

            List<string> userRoles = await aPIService.GetRolesByUser().ConfigureAwait(true);
            // For example, after an online sign-in (flag false) with a role accepted by
            // IsUserOrAdminRole, CloudSelf and Security are shown. After the local -2 path, all
            // four entries are hidden whatever the roles, and Import and CloudPrint are hidden in
            // both branches.
            if (!LocalSession.GetIsLocalAuthenticate() && await Utilities.IsUserOrAdminRole(userRoles).ConfigureAwait(true))
            {
                lvwImport.Visibility = Visibility.Collapsed;
                lvwCloudPrint.Visibility = Visibility.Collapsed;
                lvwCloudSelf.Visibility = Visibility.Visible;
                lvwSecurity.Visibility = Visibility.Visible;
            }
            else
            {
                lvwImport.Visibility = Visibility.Collapsed;
                lvwCloudPrint.Visibility = Visibility.Collapsed;
                lvwCloudSelf.Visibility = Visibility.Collapsed;
                lvwSecurity.Visibility = Visibility.Collapsed;
            }

            string emailUser = LocalSession.GetCurrentUser().Email;
            lblCurrentUser.Content = emailUser;
            // This opens the projects view without changing lvwMenu's selected item.
            SwitchView("lvwProjects");
        }

        private void cmdAbout_Click(object sender, RoutedEventArgs e)
        {
            About aboutWindow = new About
            {
                IsSemanticVersioning = true,
                HyperlinkText = "https://www.vendor.example/",
                Title = "FenleBex Desktop",
                Description = "FenleBex Desktop aplicación que permite crear, admininistrar y compartir proyectos de fotocredencialización",
                AdditionalNotes =
                    "Funcionalidades encontradas en FenleBex" +
                    Environment.NewLine + "- Administración de proyectos." +
                    Environment.NewLine + "- Edición de credenciales." +
                    Environment.NewLine + "- Enviar a imprimir de forma remota." +
                    Environment.NewLine + "- Administración de accesos desde aplicaciones moviles"
            };
            // Show opens the About window without blocking, so the main window stays usable.
            aboutWindow.Show();
        }

        private void cmdQuit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, so quitting gets the same confirmation as closing from the
            // window frame.
            Close();
        }
    }
}
