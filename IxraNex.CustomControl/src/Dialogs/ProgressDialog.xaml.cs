/*
 * Shows a progress message with a percentage and an optional close button whose close the caller
 * can veto. Text and Progress are dependency properties that the view binds to through a
 * DataContext set to the dialog itself, so callers set them to refresh what is shown. Show passes
 * the dialog to Dialog.Invoke with the close button hidden, and ShowDialog passes it to
 * ModalInvoke, optionally showing the button and installing a close callback. A click on the
 * button asks CloseAction, and only a true answer runs CloseDialog, which calls Close and then
 * raises Closed.
 */
using IxraNex.CustomControl.BaseDialogs;
using System;
using System.Windows;


namespace IxraNex.CustomControl.Dialogs
{
    /// <summary>
    /// ProgressDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressDialog : Dialog
    {
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(ProgressDialog), new PropertyMetadata(""));
        /// <summary>
        /// Progress has no explicit default, so it starts at 0, which the view formats as a
        /// percentage.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
                DependencyProperty.Register("Progress", typeof(int), typeof(ProgressDialog));

        /// <summary>
        /// Asked on every close-button click, and returning false keeps the dialog open. The
        /// constructor's default always allows the close.
        /// </summary>
        public Func<bool> CloseAction;
        public ProgressDialog()
        {
            InitializeComponent();
            // Points the view's bindings at this dialog's own Text and Progress, so no separate
            // view model is needed.
            this.DataContext = this;
            CloseAction =  () => { return true; };
        }
        public event Action Closed;
        /// <summary>
        /// 直接显示
        /// </summary>
        /// <returns></returns>
        public DialogResult Show()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                Dialog.Invoke(this, false);
                // With the button collapsed, a dialog shown this way closes only when code calls
                // CloseDialog.
                closeBtn.Visibility = Visibility.Collapsed;
            }));

            return DialogResult.No;
        }
        /// <summary>
        /// 模态显示
        /// </summary>
        /// <returns></returns>
        public DialogResult ShowDialog(Func<bool> closeAction = null, bool showClose = true)
        {
           var result = DialogResult.No;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                closeBtn.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;
                if (closeAction != null)
                {
                    // A null argument keeps whatever callback was already set, so a veto installed
                    // by an earlier call still applies.
                    CloseAction = closeAction;
                }
                // No stays the result when the dialog is not shown.
                if (ModalInvoke(this, null))
                {
                    result = DialogResult;
                }
            }));
            return result;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public void CloseDialog()
        {
            this.Close();
            // Raised only after Close has been called, so handlers run once the dialog has been
            // told to close.
            Closed?.Invoke();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloseAction.Invoke())
            {
                 CloseDialog();
            }
        }
    }
}
