/*
 * Makes a tree item toggle its expansion on a single left click and keeps double-clicks from
 * bubbling past it. It carries normal and selected variants of image, text colour, background,
 * font weight and effect, plus corner radius, inner margin and image size, all as dependency
 * properties. Only the image getter falls back, from selected to normal, and every other pair is
 * independent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace IxraNex.CustomControl.Controls
{
    public class ImageLinkageTreeViewItem : TreeViewItem
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(new CornerRadius(0)));
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(new Thickness(0)));
        /// <summary>
        /// Both backgrounds default to null rather than Transparent, unlike the text colours below.
        /// </summary>
        public static readonly DependencyProperty SelectedBackgroundProperty =
            DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(null));
        public static readonly DependencyProperty NormalBackgroundProperty =
            DependencyProperty.Register("NormalBackground", typeof(Brush), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedEffectProperty =
         DependencyProperty.Register("SelectedEffect", typeof(Effect), typeof(ImageLinkageTreeViewItem),new PropertyMetadata(null));
        /// <summary>
        /// Both weights default to Normal, so the two values differ only after one of them is set.
        /// </summary>
        public static readonly DependencyProperty SelectedFontWeightProperty =
            DependencyProperty.Register("SelectedFontWeight", typeof(FontWeight), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty NormalFontWeightProperty =
            DependencyProperty.Register("NormalFontWeight", typeof(FontWeight), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(FontWeights.Normal));
        /// <summary>
        /// Image size defaults to 16 by 16, the same as ImageButton.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(16.0));
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(16.0));
       //悬浮或选中文字颜色
        public static readonly DependencyProperty SelectedTextColorProperty =
            DependencyProperty.Register("SelectedTextColor", typeof(Brush), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(Brushes.Transparent));
        //未选中文字颜色
        public static readonly DependencyProperty NormalTextColorProperty =
            DependencyProperty.Register("NormalTextColor", typeof(Brush), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(Brushes.Transparent));
        //悬浮或选中图标
        public static readonly DependencyProperty SelectedImageProperty =
            DependencyProperty.Register("SelectedImage", typeof(ImageSource), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(null));
        //未选中图标
        public static readonly DependencyProperty NormalImageProperty =
             DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageLinkageTreeViewItem), new PropertyMetadata(null));

        /// <summary>
        /// Calls the base first so TreeViewItem's own mouse handling still runs, then flips
        /// IsExpanded on every left press, whether or not the item has children.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            IsExpanded = !IsExpanded;
        }
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Marking the double-click handled stops the routed event here, so ancestor items and
            // the tree do not receive it as unhandled.
            e.Handled = true;
        }
        public ImageSource NormalImage
        {
            get { return GetValue(NormalImageProperty) as ImageSource; }
            set { SetValue(NormalImageProperty, value); }
        }
        public ImageSource SelectedImage
        {
            // SelectedImage defaults to null, so through this property an unset SelectedImage
            // reads as NormalImage. Bindings read the dependency property itself and still see
            // null.
            get { return GetValue(SelectedImageProperty) as ImageSource ?? GetValue(NormalImageProperty) as ImageSource; }
            set { SetValue(SelectedImageProperty, value); }
        }
        public Brush NormalTextColor
        {
            get { return GetValue(NormalTextColorProperty) as Brush; }
            set { SetValue(NormalTextColorProperty, value); }
        }
        public Brush SelectedTextColor
        {
            // There is no fallback here: an unset SelectedTextColor reads as Transparent, not as
            // NormalTextColor.
            get { return GetValue(SelectedTextColorProperty) as Brush; }
            set { SetValue(SelectedTextColorProperty, value); }
        }
        public Brush NormalBackground
        {
            get { return GetValue(NormalBackgroundProperty) as Brush; }
            set { SetValue(NormalBackgroundProperty, value); }
        }
        public Brush SelectedBackground
        {
            get { return GetValue(SelectedBackgroundProperty) as Brush; }
            set { SetValue(SelectedBackgroundProperty, value); }
        }
        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public FontWeight NormalFontWeight
        {
            get { return (FontWeight)GetValue(NormalFontWeightProperty); }
            set { SetValue(NormalFontWeightProperty, value); }
        }
        public Effect SelectedEffect
        {
            // Defaults to null, meaning no effect until one is assigned.
            get { return (Effect)GetValue(SelectedEffectProperty); }
            set { SetValue(SelectedEffectProperty, value); }
        }
        public FontWeight SelectedFontWeight
        {
            get { return (FontWeight)GetValue(SelectedFontWeightProperty); }
            set { SetValue(SelectedFontWeightProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
    }
}
