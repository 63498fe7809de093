/*
 * Hosts dialogs as overlays inside one shared static panel, set by giving a Panel the attached
 * DialogParent property true or by calling SetDialogPanel. Each dialog is wrapped in a new Grid
 * with a dimming background, and that Grid is appended as the panel's last child. ModalInvoke
 * blocks its caller in a nested DispatcherFrame until Confirm, Cancel, Close or a button handler
 * ends it through PopupModal, while Invoke shows a dialog without blocking. UnLoadUI removes the
 * newest overlay and raises OnClosed, and IsInvoking lets OnlyOne dialogs refuse to open over
 * another.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace IxraNex.CustomControl.BaseDialogs
{
    /// <summary>
    /// Holds the value the closing methods store in DialogResult; None stays until one of them
    /// runs.
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Close,
        No
    }

    public class Dialog : UserControl
    {
        #region  附加属性

        /// <summary>
        /// Setting this to true on a Panel makes it the host for every dialog; false, or a
        /// non-Panel target, changes nothing.
        /// </summary>
        public static readonly DependencyProperty DialogParentProperty = DependencyProperty.RegisterAttached("DialogParent", typeof(bool), typeof(Dialog), new PropertyMetadata(false, (o, args) =>
         {
             if ((bool)args.NewValue)
             {
                 Panel panel = o as Panel;
                 if (panel != null)
                 {
                     SetDialogPanel(panel);
                 }
             }
         }));

        public static void SetDialogParent(DependencyObject element, bool value)
        {
            element.SetValue(DialogParentProperty, value);
        }

        public static bool GetDialogParent(DependencyObject element)
        {
            return (bool)element.GetValue(DialogParentProperty);
        }

        #endregion

        /// <summary>
        /// Replaces the single static host, so the last call wins; the methods below read
        /// contentPanel without a null check, so this must run before any dialog is shown.
        /// </summary>
        public static void SetDialogPanel(Panel panel)
        {
            contentPanel = panel;
        }

        private void Dialog_Unloaded(object sender, RoutedEventArgs e)
        {
            contentPanel.SizeChanged -= ContentPanel_SizeChanged;
        }

        /// <summary>
        /// Gives subclasses the host's current size once on load, then follows each resize until
        /// unload detaches the handler.
        /// </summary>
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            OnParentSizeChanged(contentPanel.RenderSize);
            contentPanel.SizeChanged += ContentPanel_SizeChanged;
        }

        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnParentSizeChanged(e.NewSize);
        }

        /// <summary>
        /// Override to lay out the dialog against the host panel's size; the base does nothing.
        /// </summary>
        protected virtual void OnParentSizeChanged(Size newSize)
        {
        }

        public Dialog()
        {
            Loaded += Dialog_Loaded;
            Unloaded += Dialog_Unloaded;
        }

        public DialogResult DialogResult { get; protected set; }

        public static event Action OnClosed;

        protected bool OnlyOne { get; set; }

        protected bool IsSingleton { get; set; }

        /// <summary>
        /// Set by LoadUI and cleared by UnLoadUI, so it reflects the latest load or unload rather
        /// than a count of open dialogs.
        /// </summary>
        public static bool IsInvoking { get; private set; } = false;

        public static Panel contentPanel;

        /// <summary>
        /// Closes every dialog that is the first child of an overlay Grid, then clears the host and
        /// pops one modal level; every child of the host is cast to Grid.
        /// </summary>
        public static void Reset()
        {
            foreach (Grid gr in contentPanel.Children.Cast<Grid>().ToList())
            {
                Dialog dialog = gr.Children[0] as Dialog;
                if (dialog != null)
                {
                    dialog.Close();
                }
            }
            contentPanel.Children.Clear();
            ComponentDispatcher.PopModal();
        }

        /// <summary>
        /// 确认操作
        /// </summary>
        public void Confirm()
        {
            // Confirm, Cancel and Close store the result before PopupModal, so a ModalInvoke
            // caller can read DialogResult once the frame returns.
            DialogResult = DialogResult.OK;
            PopupModal();
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        public void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            PopupModal();
        }

        /// <summary>
        /// 关闭弹窗
        /// </summary>
        public void Close()
        {
            DialogResult = DialogResult.Close;
            PopupModal();
        }

        private DispatcherFrame frame = null;

        /// <summary>
        /// Returns false without showing anything when an OnlyOne dialog meets an open one or an
        /// IsSingleton dialog finds its type already hosted; otherwise runs del, loads, blocks
        /// until the frame ends and returns true.
        /// </summary>
        protected static bool ModalInvoke(Dialog dialog, Action del, bool isTrans = false)
        {
            if ((IsInvoking && dialog.OnlyOne))
            {
                return false;
            }
            if (dialog.IsSingleton)
            {
                Type dialogType = dialog.GetType();
                // Compares exact runtime types of each overlay's first child, so a subclass is not
                // treated as the same dialog.
                if (contentPanel.Children.OfType<Grid>().Where(d => d.Children[0]?.GetType() == dialogType).Any())
                {
                    return false;
                }
            }

            if (del != null)
            {
                del.Invoke();
            }

            LoadUI(dialog, isTrans);

            try
            {
                //开启模态
                ComponentDispatcher.PushModal();
                //开启消息泵循环
                dialog.frame = new DispatcherFrame(true);
                // Capturing and at once releasing the mouse on the main window clears any capture
                // another element held before the frame starts.
                Mouse.Capture(Application.Current.MainWindow, CaptureMode.Element);
                Application.Current.MainWindow.ReleaseMouseCapture();

                // Returns only after PopupModal sets frame.Continue to false.
                Dispatcher.PushFrame(dialog.frame);
            }
            finally
            {
                // Runs even if the frame throws, so the overlay is removed and OnClosed fires before
                // the error reaches the caller; PopupModal pops the modal count only if the dialog
                // has not ended it already.
                UnLoadUI();
                dialog.PopupModal();
            }
            return true;
        }

        /// <summary>
        /// Applies the same OnlyOne and singleton refusals silently, marks the dialog non-modal so
        /// PopupModal unloads it instead of ending a frame, and returns right after loading.
        /// </summary>
        protected static void Invoke(Dialog dialog, bool isTrans = false)
        {
            if ((IsInvoking && dialog.OnlyOne))
            {
                return;
            }
            if (dialog.IsSingleton)
            {
                Type dialogType = dialog.GetType();
                if (contentPanel.Children.OfType<Grid>().Where(d => d.Children[0]?.GetType() == dialogType).Any())
                {
                    return;
                }
            }

            dialog.isModal = false;
            LoadUI(dialog, isTrans);
        }

        /// <summary>
        /// Only Invoke clears this; dialogs shown through ModalInvoke keep it true.
        /// </summary>
        private bool isModal = true;

        /// <summary>
        /// Modal dialogs only end the frame here, and pop the modal count once for the frame;
        /// ModalInvoke's finally removes the overlay. Non-modal dialogs remove their overlay
        /// directly.
        /// </summary>
        protected void PopupModal()
        {
            // frame is null before the push and after the first close, so a second call, such as
            // the finally block after a button click, neither ends the frame nor pops again.
            if (isModal)
            {
                if (frame != null)
                {
                    frame.Continue = false;
                    frame = null;
                    ComponentDispatcher.PopModal();
                }
            }
            else
            {
                UnLoadUI();
            }
        }

        protected virtual void ButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            PopupModal();
        }
        protected virtual void ButtonRight_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.OK;
            PopupModal();
        }

        protected virtual void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Close;
            PopupModal();
        }

        #region 载入弹窗

        /// <summary>
        /// isTrans true gives alpha 0x01 (1 of 255), almost invisible yet still a background that
        /// takes clicks; false gives 0xA5 (165), a dark dimming layer.
        /// </summary>
        public static void LoadUI(Dialog dialog, bool isTrans)
        {
            IsInvoking = true;
            contentPanel.IsHitTestVisible = true;
            dialog.HorizontalAlignment = HorizontalAlignment.Center;
            dialog.VerticalAlignment = VerticalAlignment.Center;

            Grid grid = new Grid();
            grid.Background = new SolidColorBrush(Color.FromArgb(isTrans ? (byte)(0x01) : (byte)0xA5, 0x00, 0x00, 0x00));
            grid.Children.Add(dialog);
            contentPanel.Children.Add(grid);
        }


        /// <summary>
        /// 获取只有一层遮罩层的Action方法
        /// </summary>
        /// <param name="action"></param>
        /// <param name="alpha"></param>
        /// <returns></returns>
        public static bool Invoke(Action action, byte alpha = 145)
        {
            // Adds a bare overlay at the given alpha (145 by default) while action runs
            // synchronously, then removes the last child, or clears the host if it was the only
            // one; IsInvoking and OnClosed are untouched.
            contentPanel.IsHitTestVisible = true;
            Grid grid = new Grid()
            {
                Background = new SolidColorBrush(Color.FromArgb(alpha, 0x00, 0x00, 0x00))
            };
            contentPanel.Children.Add(grid);
            action.Invoke();
            if (contentPanel.Children.Count > 1)
            {
                contentPanel.Children.RemoveAt(contentPanel.Children.Count - 1);
            }
            else
            {
                contentPanel.Children.Clear();
                contentPanel.IsHitTestVisible = false;
            }
            return true;
        }

        /// <summary>
        /// Assumes the closing dialog's Grid is the last child; when only one child remains the
        /// host is cleared and stops hit testing so the page beneath is clickable again.
        /// </summary>
        public static void UnLoadUI()
        {
            if (contentPanel.Children.Count > 1)
            {
                contentPanel.Children.RemoveAt(contentPanel.Children.Count - 1);
            }
            else
            {
                contentPanel.Children.Clear();
                contentPanel.IsHitTestVisible = false;
            }
            IsInvoking = false;
            // Static, so subscribers hear every close, modal ones included via ModalInvoke's
            // finally.
            OnClosed?.Invoke();
        }
        #endregion
    }
}
