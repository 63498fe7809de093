/*
 * Handles the demo window's button clicks by showing each dialog from the control library and
 * writing what it returned into txtResult. The two progress examples share Run, which drives a
 * ProgressDialog from a DispatcherTimer on the UI thread and stops the timer when progress reaches
 * 100 or when the dialog closes. The loading example closes its dialog on one two-second tick, and
 * the guide example steps through tips anchored to two of the window's buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using IxraNex.CustomControl.Dialogs;
using IxraNex.CustomControl.GuideDialog;

namespace CustomControlExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            linkage.ItemSource = new[] { "Overview", "General", "Audio", "About" };
        }

        private void ConvertFail_Click(object sender, RoutedEventArgs e)
        {
            var result = ConvertFailDialog.ShowDialog("The file could not be converted.", "Cancel", "Try again");
            txtResult.Text = "Conversion failed dialog: " + result;
        }

        private void Successful_Click(object sender, RoutedEventArgs e)
        {
            var result = SuccessfulDialog.ShowDialog("Conversion finished.", "The file was saved.", "Open folder", "OK");
            txtResult.Text = "Successful dialog: " + result;
        }

        /// <summary>Raises the dialog's progress every 50 ms and closes it at 100.</summary>
        private static void Run(ProgressDialog dialog)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) =>
            {
                dialog.Progress++;
                // Starting from 0, it takes 100 ticks of 50 ms, about 5 seconds, to reach 100.
                if (dialog.Progress >= 100)
                {
                    timer.Stop();
                    dialog.CloseDialog();
                }
            };
            // Without this, closing the dialog early would leave the timer ticking and raising
            // Progress on a closed dialog.
            dialog.Closed += timer.Stop;
            timer.Start();
        }

        private void Progress_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ProgressDialog { Text = "Converting..." };
            Run(dialog);
            dialog.Show();
        }

        private void ProgressModal_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ProgressDialog { Text = "Converting, close to stop..." };
            // The timer is started before ShowDialog so that progress advances while the dialog is
            // open.
            Run(dialog);
            // The close button asks first; answering Cancel vetoes the close.
            dialog.ShowDialog(() => ConvertFailDialog.ShowDialog("Stop the conversion?", "Cancel", "Stop") == IxraNex.CustomControl.BaseDialogs.DialogResult.OK);
            txtResult.Text = "Modal progress closed at " + dialog.Progress + "%";
        }

        private void Loading_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FileLoadDialog();
            dialog.ShowLoadingDialog("Loading the file...");
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            // The timer stops on its first tick, so the dialog is closed once, after 2 seconds.
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                dialog.CloseDialog();
            };
            timer.Start();
        }

        private void Guide_Click(object sender, RoutedEventArgs e)
        {
            // Step and TotalStep number the tips, 1 of 2 and 2 of 2.
            var guides = new List<GuideModel>
            {
                new GuideModel { UserControl = btnConvertFail, Title = "Dialogs", TipText = "This button shows a failure message.", Step = 1, TotalStep = 2, ButtonContent = "Next", ArrowDirection = StepTip.Direction.Top },
                new GuideModel { UserControl = btnSuccessful, Title = "Dialogs", TipText = "This one shows a success message.", Step = 2, TotalStep = 2, ButtonContent = "Done", ArrowDirection = StepTip.Direction.Top },
            };
            GuideDialog.ShowDialog(guides, null);
            txtResult.Text = "Guide finished";
        }
    }
}
