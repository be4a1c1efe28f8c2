/*
 * Shows the warning about irreversible local deletion beside a project's name and collects the
 * text the user types. ResponseText reads that box, and OK closes the dialog with a true result.
 */
using FenleBex.Dto;
using System.Windows;

namespace FenleBex.View
{
    /// <summary>
    /// Lógica de interacción para CustomInputDialog.xaml
    /// </summary>
    public partial class CustomInputDialog : Window
    {
        string indications = "Eliminar el proyecto y su información de forma local es irreversible. En la caja de texto que se encuentra debajo, ingresa el nombre del proyecto para confirmar la acción.";
        public CustomInputDialog(ProjectDetail projectDetail, Window owner)
        {
            InitializeComponent();
            Owner = owner;
            MessageLabel.Text = indications;
            ProjectName.Text = projectDetail.Name;
        }

        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
            set { ResponseTextBox.Text = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }
    }
}
