/*
 * Shows a modal message with two lines of text and two captioned buttons, created and shown on the
 * application dispatcher by the static ShowDialog. Each caption goes into its button's Tag, which
 * the view binds to Content. The button with the shorter caption gets its Width bound to the
 * other's ActualWidth, so both buttons match. The bottom buttons defer to the base Dialog
 * handlers, and the dialog's DialogResult is handed back to the caller.
 */
using IxraNex.CustomControl.BaseDialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IxraNex.CustomControl.Dialogs
{
    /// <summary>
    /// SuccessfulDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SuccessfulDialog : Dialog
    {
        public SuccessfulDialog()
        {
            InitializeComponent();

        }

        public static DialogResult ShowDialog(string str,string str2, string btn1, string btn2)
        {
            var result = DialogResult.OK;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SuccessfulDialog dialog = new SuccessfulDialog();

                ModalInvoke(dialog, () => {
                    dialog.txt1.Text = str;
                    dialog.txt2.Text = str2;
                    dialog.btn1.Tag = btn1;
                    dialog.btn2.Tag = btn2;
                    // Compares character counts, not rendered widths. With "OK" (2) and "Cancel"
                    // (6), btn1 is bound to btn2's ActualWidth, and a tie also binds btn1 to btn2.
                    // Both captions must be non-null, since their Length is read here.
                    if (btn1.Length > btn2.Length)
                    {
                        dialog.btn2.SetBinding(FrameworkElement.WidthProperty, new Binding { ElementName = "btn1", Path = new PropertyPath("ActualWidth") });
                    }else
                    {
                        dialog.btn1.SetBinding(FrameworkElement.WidthProperty, new Binding { ElementName = "btn2", Path = new PropertyPath("ActualWidth") });
                    }
                });
                // Dispatcher.Invoke runs synchronously, so this assignment is finished before
                // result is returned.
                result = dialog.DialogResult;
            }));
            return result;
        }
        /// <summary>
        /// 右上角关闭按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 左底部按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        new private void ButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the Dialog handler of the same name, which the view's left button
            // reaches through its Click attribute.
            base.ButtonLeft_Click(sender, e);
        }


        new private void ButtonRight_Click(object sender, RoutedEventArgs e)
        {
            base.ButtonRight_Click(sender, e);
        }

    }
}
