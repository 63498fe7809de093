/*
 * Runs a step-by-step overlay tour. A border over the content is clipped to leave a rounded hole
 * around the current step's control, and a StepTip callout is placed beside that hole. The field
 * currentStep counts the steps already shown: StartGuide increments it, so StepTip_OnNext treats
 * guides[currentStep - 1] as the visible step. The tour advances through the tip's Next button or
 * a click inside the hole. The last step or the tip's close button ends the dialog through
 * ButtonRight_Click, and ShowDialog runs the callback only when ModalInvoke returns true. Resizing
 * the content restarts the tour from the first step.
 */
using IxraNex.CustomControl.BaseDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxraNex.CustomControl.GuideDialog
{
    /// <summary>
    /// GuideDialog.xaml 的交互逻辑
    /// </summary>
    public partial class GuideDialog : Dialog
    {
        IList<GuideModel> guides;
        /// <summary>
        /// Index of the next guide to show; after guides[i] is displayed it equals i + 1.
        /// </summary>
        int currentStep;
        StepTip stepTip;

        PathGeometry borderGeometry = new PathGeometry();

        public static void ShowDialog(IList<GuideModel> guides,Action callback)
        {
            Application.Current.Dispatcher.Invoke(delegate {
                GuideDialog dialog = new GuideDialog(guides);
                // The callback runs only when ModalInvoke reports true.
                if (ModalInvoke(dialog, null, true))
                {
                    callback?.Invoke();
                }
            });
        }

        public GuideDialog(IList<GuideModel> guides)
        {
            this.guides = guides;
            InitializeComponent();
            // Sizing and the first step wait for Loaded, because ActualWidth, ActualHeight and
            // TranslatePoint give no real layout values before then.
            Loaded += GuideDialog_Loaded;
        }

        private void GuideDialog_Loaded(object sender, RoutedEventArgs e)
        {
            currentStep = 0;
            // The dialog takes the content panel's size. guides must be non-empty, or guides[0]
            // throws.
            this.Width = contentPanel.ActualWidth;
            this.Height = contentPanel.ActualHeight;
            StartGuide(guides[currentStep]);
            // Subscribed only after the first step is shown, so any later size change restarts the
            // tour.
            contentPanel.SizeChanged += ContentPanel_SizeChanged;
        }

        private async void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The delay lets the panel's layout update before positions are measured again. The
            // clip, the tip and the step index are all reset, so progress returns to the first
            // step.
            await Task.Delay(100);
            borderGeometry = new PathGeometry();
            canvas.Children.Clear();
            currentStep = 0;
            this.Width = e.NewSize.Width;
            this.Height = e.NewSize.Height;
            StartGuide(guides[currentStep]);
        }

        public void StartGuide(GuideModel guide)
        {
            FrameworkElement element = guide.UserControl;
            Point point = element.TranslatePoint(new Point(0, 0), contentPanel);

            RectangleGeometry rootgeo = new RectangleGeometry();
            rootgeo.Rect = new Rect(0, 0, this.Width, this.Height);
            // Unioning the full rectangle into the previous clip fills the old hole, so after the
            // Exclude below only the current step's hole remains.
            borderGeometry = Geometry.Combine(borderGeometry, rootgeo, GeometryCombineMode.Union, null);


            RectangleGeometry geo = new RectangleGeometry();
            double spanX = 8;
            double spanY = 10;
            // The hole is the control's bounds padded 8 px sideways and 10 px vertically: a
            // control at (100, 40) of size 80×30 gives a hole at (92, 30) of size 96×50 with 5 px
            // corners.
            geo.Rect = new Rect(point.X- spanX, point.Y- spanY,
                element.ActualWidth+ 2*spanX,
                element.ActualHeight+ 2*spanY);

            geo.RadiusX = 5;
            geo.RadiusY = 5;

            borderGeometry = Geometry.Combine(borderGeometry, geo, GeometryCombineMode.Exclude, null);

            // The border is drawn everywhere except inside the hole, so the highlighted control
            // shows through.
            border.Clip = borderGeometry;

            InitHintControl(guide, point);

            currentStep++;
        }

        private async void InitHintControl(GuideModel guideModel, Point point)
        {
            stepTip = new StepTip(guideModel.ArrowDirection, guideModel.Title, guideModel.TipText, guideModel.ButtonContent, guideModel.Step, guideModel.TotalStep);
            // Hidden rather than Collapsed, so the tip still takes part in layout and has an
            // ActualWidth and ActualHeight after the delay for the placement maths.
            stepTip.Visibility = Visibility.Hidden;

            stepTip.HorizontalAlignment = HorizontalAlignment.Center;
            stepTip.OnNext += StepTip_OnNext;
            stepTip.OnClosed += StepTip_OnClosed;
            canvas.Children.Add(stepTip);
            canvas.ClipToBounds = true;
            await Task.Delay(50);
            // The placement puts the tip opposite its arrow. For Top, with X=100, control width 80
            // and tip width 200, the tip's left is 100 + (80 - 200) / 2 = 40, and its top is 1.5
            // control heights below the control's top. Bottom places the tip's bottom edge one
            // control height above the control. Left starts the tip two control widths right of X.
            // Right puts the tip 20 px left of the control, top-aligned.
            switch (guideModel.ArrowDirection) {
                case StepTip.Direction.Top:
                    Canvas.SetLeft(stepTip, point.X + (guideModel.UserControl.ActualWidth - stepTip.ActualWidth) / 2);
                    Canvas.SetTop(stepTip, point.Y + guideModel.UserControl.ActualHeight * 1.5);

                    break;
                case StepTip.Direction.Bottom:
                    Canvas.SetLeft(stepTip, point.X + (guideModel.UserControl.ActualWidth - stepTip.ActualWidth) / 2);
                    Canvas.SetBottom(stepTip, this.ActualHeight - point.Y + guideModel.UserControl.ActualHeight);
                    break;
                case StepTip.Direction.Left:
                    Canvas.SetLeft(stepTip, point.X + (guideModel.UserControl.ActualWidth) * 2);
                    Canvas.SetTop(stepTip, point.Y + (guideModel.UserControl.ActualHeight - stepTip.ActualHeight) / 2);
                    break;
                case StepTip.Direction.Right:
                    Canvas.SetLeft(stepTip, point.X - stepTip.ActualWidth- 20);
                    Canvas.SetTop(stepTip, point.Y );
                    break;
            }
            stepTip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called by the Next button and by clicks on the highlighted control. On the last step it
        /// ends the dialog, then runs that step's Command; otherwise it shows the next step and runs
        /// the next step's Command.
        /// </summary>
        private void StepTip_OnNext()
        {
            if (guides.Count == 0) return;
            GuideModel guide = guides[currentStep - 1];
            // currentStep equals Count only once the last guide has been shown. The dialog then
            // ends first, and that step's Command runs afterwards.
            if (guides.Count == currentStep)
            {
                EndStep();
                guide.Command?.Execute(null);
                return;
            }
                   
            GuideModel nextGuide = guides[currentStep];

            if (guide != null)
            {
                // Removes the previous tip before StartGuide adds the next one.
                canvas.Children.Clear();
            }
            if (nextGuide != null)
            {
                StartGuide(nextGuide);
                // The newly shown step's Command runs after its hole and tip are in place.
                nextGuide.Command?.Execute(null);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(border);
            // A point inside the clip lies on the dimmed area and is ignored. A point outside it,
            // i.e. within the hole, advances the tour.
            var result = border.Clip.FillContains(p, 0, ToleranceType.Relative);
            if (!result)
            {
                StepTip_OnNext();
            }
        }

        private void StepTip_OnClosed()
        {
            // Closing ends the dialog the same way EndStep does.
            ButtonRight_Click(this, null);
        }
       
        public void EndStep() {
            ButtonRight_Click(this, null);
        }
    }

    /// <summary>
    /// Data for one tour step. GuideDialog reads UserControl as the highlighted element, and passes
    /// ArrowDirection, Title, TipText, ButtonContent, Step and TotalStep to the StepTip; Command
    /// runs when the tour reaches or leaves that step.
    /// </summary>
    public class GuideModel {
        public bool IsNear { get; set; }
        FrameworkElement userControl;
        public FrameworkElement UserControl { get => userControl; set => userControl = value; }
        public string Title { get; set; }
        public object TipText { get; set; }
        public int Angle { get; set; }
        public int Step { get; set; }
        public int TotalStep { get; set; }
        public string ButtonContent { get; set; }
        public StepTip.Direction ArrowDirection { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
      
    }
}
