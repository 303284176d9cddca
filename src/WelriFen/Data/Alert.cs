/*
 * Wraps CustomMessageBox in a static call that sets the message and title, shows the box modally
 * and returns the user's DialogResult.
 */
using System.Windows.Forms;

namespace WelriFen.Data
{
    public class Alert
    {
        public static DialogResult Show(string message, string headerTitle = "Message")
        {
            CustomMessageBox alert = new CustomMessageBox();
            alert.message = message;
            alert.headerTitle = headerTitle;
            return alert.ShowDialog();
        }
    }
}
