/*
 * Adds image states to ButtonEx: normal, hover and pressed images, an image size that defaults to
 * 16 by 16, and an InnerMargin for offsetting content. Its look comes from a default style keyed
 * to ImageButton. A missing state image falls back through the getters, from pressed to hover to
 * normal. When the button loads without content or without a normal image, InnerMargin is set to 6
 * on the left.
 */
using System.Windows;
using System.Windows.Media;

namespace IxraNex.CustomControl.Controls
{
    public class ImageButton : ButtonEx
    {
        public ImageButton()
        {
            // Checked on Loaded rather than in the constructor, so that values set in XAML are
            // already applied. This overwrites any InnerMargin given earlier, and it runs again
            // whenever Loaded fires again.
            Loaded += (s, e) =>
            {
                if (this.Content == null || NormalImage == null)
                {
                    InnerMargin = new Thickness(6, 0, 0, 0);
                }
            };
        }
        static ImageButton()
        {
            // Makes WPF look up a theme style keyed by ImageButton instead of the inherited Button
            // style, so that style has to provide the template that shows the images.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));

        }
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageButton), new PropertyMetadata(16.0));
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageButton), new PropertyMetadata(16.0));
        public static readonly DependencyProperty HoverImageProperty =
               DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));
        public static readonly DependencyProperty NormalImageProperty =
              DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));
        public static readonly DependencyProperty PressedImageProperty =
               DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(ImageButton), new PropertyMetadata(new Thickness(0)));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        /// <summary>
        /// 悬停图片
        /// </summary>
        public ImageSource HoverImage
        {
            // These images default to null, unlike ButtonEx's brushes, so an unset HoverImage does
            // read as NormalImage through this property.
            get { return GetValue(HoverImageProperty) as ImageSource ?? GetValue(NormalImageProperty) as ImageSource; }
            set { SetValue(HoverImageProperty, value); }
        }
        /// <summary>
        /// 没有点击图片
        /// </summary>
        public ImageSource NormalImage
        {
            get { return GetValue(NormalImageProperty) as ImageSource; }
            set { SetValue(NormalImageProperty, value); }
        }
        /// <summary>
        /// 点击图片
        /// </summary>
        public ImageSource PressedImage
        {
            // An unset PressedImage shows HoverImage, or NormalImage if that is also unset. With
            // all three unset, the result is null.
            get { return GetValue(PressedImageProperty) as ImageSource ?? GetValue(HoverImageProperty) as ImageSource ?? GetValue(NormalImageProperty) as ImageSource; }
            set { SetValue(PressedImageProperty, value); }
        }
        /// <summary>
        /// 按钮内容偏移距
        /// </summary>
        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }
    }
}
