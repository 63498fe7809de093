/*
 * Shows a loading message with an animated GIF on one dialog instance that the caller opens with
 * ShowLoadingDialog and later closes with CloseDialog. Both calls run through Dispatcher.Invoke,
 * so they can be made from any thread.
 */
using IxraNex.CustomControl.BaseDialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using XamlAnimatedGif;

namespace IxraNex.CustomControl.Dialogs
{
    /// <summary>
    /// FileLoadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FileLoadDialog : Dialog
    {
        public FileLoadDialog()
        {
            InitializeComponent();
        }

        public void ShowLoadingDialog(string str, bool showBtnClose = true)
        {
            Application.Current.Dispatcher.Invoke(delegate {
                this.txt.Text = str;
                // Passing false hides the close button, leaving CloseDialog as the only way this
                // code closes the dialog.
                btnClose.Visibility = showBtnClose ? Visibility.Visible : Visibility.Collapsed;
                Invoke(this, false);
            });
        }

        public void CloseDialog()
        {
            Application.Current.Dispatcher.Invoke(delegate {
                // Clearing the GIF source stops its animation before the dialog closes.
                AnimationBehavior.SetSourceUri(imgGif, null);
                Close();
            });
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
