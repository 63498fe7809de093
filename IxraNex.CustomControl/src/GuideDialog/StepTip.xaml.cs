/*
 * A callout control showing a title, tip content, a step counter and Next and Close buttons. Its
 * arrow direction keeps one outer grid row or column of its grid visible and zeroes the other
 * three. Its DataContext is itself, so its XAML binds to its own dependency properties. The
 * buttons only raise OnNext and OnClosed, leaving the owner to decide what happens. The layout
 * callbacks run again on Loaded because setting a property to its default value fires no change
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxraNex.CustomControl.GuideDialog
{
    /// <summary>
    /// StepTip.xaml 的交互逻辑
    /// </summary>
    public partial class StepTip : UserControl
    {
        public enum Direction { Top, Bottom, Left, Right }
        public event Action OnClosed;
        public event Action OnNext;
        /// <summary>
        /// The default is Left, so passing Left to the constructor never fires DirectionChanged;
        /// StepTip_Loaded covers that case.
        /// </summary>
        public static readonly DependencyProperty ArrowDirectionProperty =
            DependencyProperty.Register("ArrowDirection", typeof(Direction), typeof(StepTip), new PropertyMetadata(Direction.Left, DirectionChanged));
        /// <summary>
        /// The default is 1, so a TotalStep of 1 never fires its callback; StepTip_Loaded calls it
        /// explicitly. The same callback also sets the title's visibility.
        /// </summary>
        public static readonly DependencyProperty TotalStepProperty =
        DependencyProperty.Register("TotalStep", typeof(int), typeof(StepTip), new PropertyMetadata(1, TotalStepChanged));
        public static readonly DependencyProperty CurrentStepProperty =
            DependencyProperty.Register("CurrentStep", typeof(int), typeof(StepTip), new PropertyMetadata(1));

        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(StepTip), new PropertyMetadata("OK"));
        public static readonly DependencyProperty TipTextProperty =
            DependencyProperty.Register("TipText", typeof(object), typeof(StepTip), new PropertyMetadata(""));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(StepTip), new PropertyMetadata(string.Empty));
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public object TipText
        {
            get => GetValue(TipTextProperty);
            set => SetValue(TipTextProperty, value);
        }
        public object ButtonContent
        {
            get => GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }
        public int CurrentStep
        {
            get => (int)GetValue(CurrentStepProperty);
            set => SetValue(CurrentStepProperty, value);
        }
        public int TotalStep
        {
            get => (int)GetValue(TotalStepProperty);
            set => SetValue(TotalStepProperty, value);
        }
        public Direction ArrowDirection
        {
            get => (Direction)GetValue(ArrowDirectionProperty);
            set => SetValue(ArrowDirectionProperty, value);
        }

        public StepTip(Direction arrowDirection, string title, object tipText, string buttonContent, int currentStep, int totalStep)
        {
            // InitializeComponent has to come before the property sets, because their change
            // callbacks reach into named grid parts.
            InitializeComponent();
            this.DataContext = this;
            ArrowDirection = arrowDirection;
            Title = title;
            TipText = tipText;
            // Non-string tip content, such as an element, has the ContentTemplate cleared so it
            // renders on its own; strings keep the XAML template.
            if (!(tipText is string))
            {
                contentControl.ContentTemplate = null;
            }
            ButtonContent = buttonContent;
            CurrentStep = currentStep;
            TotalStep = totalStep;
            this.Loaded += StepTip_Loaded;
        }

        private void StepTip_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-applies both layout rules for values that matched their defaults and so raised no
            // callback during construction.
            DirectionChanged(this, new DependencyPropertyChangedEventArgs());
            TotalStepChanged(this, new DependencyPropertyChangedEventArgs());
        }

        static void TotalStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var stepTip = d as StepTip;
            // A TotalStep of 1 hides the step counter and 3 shows it. The title is hidden when
            // empty, but because Title has no callback of its own, a later Title change is not
            // re-evaluated here.
            stepTip.txtNum.Visibility = stepTip.TotalStep == 1 ? Visibility.Collapsed : Visibility.Visible;

            stepTip.txtTitle.Visibility = string.IsNullOrEmpty(stepTip.Title) ? Visibility.Collapsed : Visibility.Visible;
        }

        static void DirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stepTip = (d as StepTip);
            // All four outer tracks are reset to Auto first, so zeroes left by a previous
            // direction do not carry over. Each case then zeroes three tracks: Top keeps row1,
            // Bottom row3, Left colum1 and Right colum3.
            stepTip.row1.Height = stepTip.row3.Height = stepTip.colum1.Width = stepTip.colum3.Width = GridLength.Auto;
            switch (stepTip.ArrowDirection)
            {
                case Direction.Top:
                    stepTip.colum1.Width = stepTip.colum3.Width = stepTip.row3.Height = new GridLength(0);
                    break;
                case Direction.Bottom:
                    stepTip.colum1.Width = stepTip.colum3.Width = stepTip.row1.Height = new GridLength(0);
                    break;
                case Direction.Left:
                    stepTip.row1.Height = stepTip.colum3.Width = stepTip.row3.Height = new GridLength(0);
               
                    break;
                case Direction.Right:
                    stepTip.row1.Height = stepTip.colum1.Width = stepTip.row3.Height = new GridLength(0);
                    break;
                default:
                    break;
            }        
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing; GuideDialog subscribes both events right
            // after creating the tip.
            OnNext?.Invoke();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OnClosed?.Invoke();
        }
    }
}
