/*
 * Shows a WPF message box with the given text, owned by the given window.
 */
using System.Windows;

namespace melvimex
{
    public static class SimpleMessageBox
    {
        public static void ShowMessage(Window owner, string text)
        {
            MessageBox.Show(owner, text);
        }
    }
}
