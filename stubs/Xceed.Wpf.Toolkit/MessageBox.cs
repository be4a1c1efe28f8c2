// Stand-in for the Xceed.Wpf.Toolkit package: only MessageBox.Show, which hands on to
// System.Windows.MessageBox. It has none of the toolkit's styling or other controls.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            if (owner == null)
            {
                return System.Windows.MessageBox.Show(messageText, caption, button, icon);
            }
            return System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }
}
