// Stand-in for the Gat.Controls "About" window package: a plain window built in code that
// shows the title, the entry assembly's version, the description, a link, the notes and an
// OK button. It has none of the original's styling, logo or assembly-attribute lookups.
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Gat.Controls
{
    public class About : Window
    {
        public About()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += (sender, e) => BuildContent();
        }

        public bool IsSemanticVersioning { get; set; }

        public string HyperlinkText { get; set; }

        public string Description { get; set; }

        public string AdditionalNotes { get; set; }

        private void BuildContent()
        {
            var panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 480 };

            panel.Children.Add(new TextBlock { Text = Title, FontSize = 18, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = "Versión " + GetVersionText(), Margin = new Thickness(0, 4, 0, 8) });
            AddText(panel, Description);

            if (!string.IsNullOrEmpty(HyperlinkText))
            {
                var link = new Hyperlink(new Run(HyperlinkText));
                link.Click += (sender, e) => Process.Start(HyperlinkText);
                panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 0, 0, 8) });
            }

            AddText(panel, AdditionalNotes);

            var ok = new Button
            {
                Content = "Aceptar",
                MinWidth = 80,
                IsDefault = true,
                IsCancel = true,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 8, 0, 0)
            };
            ok.Click += (sender, e) => Close();
            panel.Children.Add(ok);

            Content = panel;
        }

        private static void AddText(Panel panel, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }
        }

        private string GetVersionText()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            return IsSemanticVersioning ? version.ToString(3) : version.ToString();
        }
    }
}
