/*
 * Extends Button with separate brushes for text, background and border in the normal, hover and
 * pressed states, plus a corner radius, all held as dependency properties. It also centres a
 * ToolTip object horizontally on the button each time the tooltip opens. Every brush defaults to
 * Brushes.Transparent, so a getter's fallback to another property applies only when a value has
 * been explicitly set to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace IxraNex.CustomControl.Controls
{
    /// <summary>
    /// 普通按钮控件
    /// </summary>
    public class ButtonEx : Button
    {
        public static readonly DependencyProperty HoverBackgroundProperty =
                DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty NormalBackgroundProperty =
              DependencyProperty.Register("NormalBackground", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty HoverBorderBrushProperty =
        DependencyProperty.Register("HoverBorderBrush", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));
        /// <summary>
        /// CornerRadius defaults to zero on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ButtonEx), new PropertyMetadata(new CornerRadius()));
        public static readonly DependencyProperty PressedColorProperty =
                    DependencyProperty.Register("PressedColor", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty NormalColorProperty =
                  DependencyProperty.Register("NormalColor", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty HoverColorProperty =
                      DependencyProperty.Register("HoverColor", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty NormalBorderBrushProperty =
        DependencyProperty.Register("NormalBorderBrush", typeof(Brush), typeof(ButtonEx), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Shifts the tooltip by half the width difference so that it centres on the button. A
        /// 100-wide button with a 60-wide tooltip gets an offset of 20, and a 60-wide button with a
        /// 100-wide tooltip gets -20. This applies only when ToolTip holds a ToolTip object, so a
        /// plain string tooltip keeps its usual offset.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (this.ToolTip is ToolTip tooltip)
            {
                // Measuring with unbounded space yields the tooltip's natural width in
                // DesiredSize, even before it has been laid out.
                tooltip.Measure(new Size(double.MaxValue, double.MaxValue));
                tooltip.HorizontalOffset = (this.ActualWidth - tooltip.DesiredSize.Width) / 2;
            }
            base.OnToolTipOpening(e);
        }

        /// <summary>
        /// 悬停文字颜色
        /// </summary>
        public Brush HoverColor
        {
            // Falls back to NormalColor only when HoverColor holds null, since an unset value
            // reads as the Transparent default. Bindings and triggers read the dependency property
            // directly, so this fallback reaches only code that uses the CLR property.
            get { return GetValue(HoverColorProperty) as Brush??GetValue(NormalColorProperty) as Brush; }
            set { SetValue(HoverColorProperty, value); }
        }
        /// <summary>
        /// 没有点击文字颜色
        /// </summary>
        public Brush NormalColor
        {
            get { return GetValue(NormalColorProperty) as Brush; }
            set { SetValue(NormalColorProperty, value); }
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        /// <summary>
        /// 悬停边框颜色
        /// </summary>
        public Brush HoverBorderBrush
        {
            get { return (Brush)GetValue(HoverBorderBrushProperty); }
            set { SetValue(HoverBorderBrushProperty, value); }
        }
        /// <summary>
        /// 正常边框颜色
        /// </summary>
        public Brush NormalBorderBrush
        {
            get { return GetValue(NormalBorderBrushProperty) as Brush; }
            set { SetValue(NormalBorderBrushProperty, value); }
        }
        /// <summary>
        /// 正常背景颜色
        /// </summary>
        public Brush NormalBackground
        {
            get { return GetValue(NormalBackgroundProperty) as Brush; }
            set { SetValue(NormalBackgroundProperty, value); }
        }
        /// <summary>
        /// 悬浮背景颜色
        /// </summary>
        public Brush HoverBackground
        {
            get { return GetValue(HoverBackgroundProperty) as Brush; }
            set { SetValue(HoverBackgroundProperty, value); }
        }
    }
}
