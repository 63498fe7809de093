/*
 * Shows a modal message dialog with up to two captioned buttons on the UI thread and returns the
 * DialogResult it ends with. Each static entry point builds a new dialog. Inside the setup
 * callback passed to ModalInvoke, it fills the text and button captions, optionally collapses
 * btn1, and makes both buttons the same width by binding the button with the shorter caption to
 * the other's ActualWidth. The result is read from the dialog once ModalInvoke returns. Button
 * clicks are forwarded to the base Dialog handlers.
 */
using IxraNex.CustomControl.BaseDialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace IxraNex.CustomControl.Dialogs
{
    /// <summary>
    /// ConvertFailDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ConvertFailDialog : Dialog
    {
        public ConvertFailDialog()
        {
            InitializeComponent();
        }

        public static DialogResult ShowDialog(string str, string btn1, string btn2, bool showCancel = true)
        {
            // Dispatcher.Invoke runs the delegate synchronously, so result has been reassigned
            // from the dialog by the time it is returned; OK is only its starting value.
            DialogResult result = DialogResult.OK;
            Application.Current.Dispatcher.Invoke(delegate {
                ConvertFailDialog dialog = new ConvertFailDialog();
                ModalInvoke(dialog, () =>
                {
                    dialog.partTipTxt.Text = str;
                    dialog.btn1.Tag = btn1;
                    dialog.btn2.Tag = btn2;
                    // With showCancel false only btn2 remains visible, and the width matching
                    // below is skipped.
                    dialog.btn1.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

                    if (showCancel) {
                        // Caption length in characters stands in for rendered width: for btn1
                        // "Cancel" (6) and btn2 "Retry" (5), btn2 follows btn1's ActualWidth;
                        // equal lengths bind btn1 to btn2. A null caption throws here.
                        if (btn1.Length > btn2.Length)
                        {
                            dialog.btn2.SetBinding(FrameworkElement.WidthProperty, new Binding() { ElementName = "btn1", Path = new PropertyPath("ActualWidth") });
                        }
                        else
                        {
                            dialog.btn1.SetBinding(FrameworkElement.WidthProperty, new Binding() { ElementName = "btn2", Path = new PropertyPath("ActualWidth") });
                        }
                    }
                }, false);
                // Read after ModalInvoke returns, so it reflects whatever the dialog's buttons
                // set.
                result = dialog.DialogResult;
            });
            return result;
        }

        public static DialogResult ShowDialog2(string str,string str2, string btn1, string btn2, bool showCancel = true)
        {
            DialogResult result = DialogResult.OK;
            Application.Current.Dispatcher.Invoke(delegate {
                ConvertFailDialog dialog = new ConvertFailDialog();
                ModalInvoke(dialog, () =>
                {
                    dialog.partTipTxt.Text = str;
                    dialog.btn1.Tag = btn1;
                    dialog.btn2.Tag = btn2;
                    dialog.partTipTxt2.Text = str2;
                    // The second message line takes up no space when str2 is null or empty.
                    dialog.partTipTxt2.Visibility = string.IsNullOrEmpty(str2) ? Visibility.Collapsed : Visibility.Visible;
                    dialog.btn1.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

                    if (showCancel)
                    {
                        if (btn1.Length > btn2.Length)
                        {
                            dialog.btn2.SetBinding(FrameworkElement.WidthProperty, new Binding() { ElementName = "btn1", Path = new PropertyPath("ActualWidth") });
                        }
                        else
                        {
                            dialog.btn1.SetBinding(FrameworkElement.WidthProperty, new Binding() { ElementName = "btn2", Path = new PropertyPath("ActualWidth") });
                        }
                    }
                }, false);
                result = dialog.DialogResult;
            });
            return result;
        }

        private void ButtonRight_Click(object sender, RoutedEventArgs e)
        {
            base.ButtonRight_Click(sender, e);
        }

        private void ButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            base.ButtonLeft_Click(sender, e);
        }

        /// <summary>
        /// The close image button closes the dialog directly rather than going through the base
        /// button handlers.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
