/*
 * Extends ToggleButtonEx with dependency properties for a picture per state, hover pictures,
 * per-state text, orientation, inner spacing, image size and a free extra value. Styles and
 * bindings can set all of them. The only logic is a Loaded handler that drops the inner spacing
 * when there is no normal text, and a CheckedImage getter that falls back to NormalImage.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace IxraNex.CustomControl.Controls
{
	public class ImageToggleButton:ToggleButtonEx
	{
		public static readonly DependencyProperty CheckedHoverImageProperty =
						DependencyProperty.Register("CheckedHoverImage", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));
		/// <summary>
		/// Extend accepts any object and defaults to null; nothing in this class reads it.
		/// </summary>
		public static readonly DependencyProperty ExtendProperty =
			DependencyProperty.Register("Extend", typeof(object), typeof(ImageToggleButton), new PropertyMetadata(null));

		public static readonly DependencyProperty NoCheckedHoverImageProperty =
																DependencyProperty.Register("NoCheckedHoverImage", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

		/// <summary>
		/// Both text properties default to an empty string rather than null, so the Loaded check
		/// below treats an unset NormalText like an empty one.
		/// </summary>
		public static readonly DependencyProperty PressedTextProperty =
										DependencyProperty.Register("PressedText", typeof(string), typeof(ImageToggleButton), new PropertyMetadata(""));

		public static readonly DependencyProperty NormalTextProperty =
					DependencyProperty.Register("NormalText", typeof(string), typeof(ImageToggleButton), new PropertyMetadata(""));

		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ImageToggleButton), new PropertyMetadata(Orientation.Horizontal));

		public static readonly DependencyProperty InnerMarginProperty =
			DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(ImageToggleButton), new PropertyMetadata(new Thickness(0)));

		public static readonly DependencyProperty CheckedImageProperty =
			DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

		public static readonly DependencyProperty NormalImageProperty =
			DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

		/// <summary>
		/// The default must be a double to match the registered type, because WPF rejects a default
		/// value whose type differs when the property is registered.
		/// </summary>
		public static readonly DependencyProperty ImageHeightProperty =
			DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageToggleButton), new PropertyMetadata(16d));

		public static readonly DependencyProperty ImageWidthProperty =
			DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageToggleButton), new PropertyMetadata(16d));

		public ImageToggleButton()
		{
			// Loaded can fire again each time the button is put back into a visual tree, so the
			// check repeats then. It only ever writes zero and never restores an earlier margin.
			this.Loaded += (s, e) => {
				// With NormalText null or empty, InnerMargin becomes 0 on all four sides, whatever
				// the style set, so a picture-only button carries no inner spacing.
				if (string.IsNullOrEmpty(this.NormalText))
				{
					this.InnerMargin = new Thickness(0);
				}
			};
		}

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set
			{
				SetValue(OrientationProperty, value);
			}
		}

		public Thickness InnerMargin
		{
			get { return (Thickness)GetValue(InnerMarginProperty); }
			set { SetValue(InnerMarginProperty, value); }
		}

		public double ImageWidth
		{
			get { return (double)GetValue(ImageWidthProperty); }
			set
			{
				SetValue(ImageWidthProperty, value);
			}
		}

		public double ImageHeight
		{
			get { return (double)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}

		public ImageSource NormalImage
		{
			get { return (ImageSource)GetValue(NormalImageProperty); }
			set { SetValue(NormalImageProperty, value); }
		}

		public ImageSource CheckedImage
		{
			// When no CheckedImage was set, this returns NormalImage, so a button given only
			// NormalImage shows one picture in both states. XAML bindings read the dependency
			// property directly and skip this getter, so they still see null.
			get { return (ImageSource)GetValue(CheckedImageProperty) ?? (ImageSource)GetValue(NormalImageProperty); }
			set { SetValue(CheckedImageProperty, value); }
		}

		public string NormalText
		{
			get { return (string)GetValue(NormalTextProperty); }
			set { SetValue(NormalTextProperty, value); }
		}

		public string PressedText
		{
			get { return (string)GetValue(PressedTextProperty); }
			set { SetValue(PressedTextProperty, value); }
		}

		public ImageSource NoCheckedHoverImage
		{
			get { return (ImageSource)GetValue(NoCheckedHoverImageProperty); }
			set { SetValue(NoCheckedHoverImageProperty, value); }
		}

		public object Extend { get { return GetValue(ExtendProperty); } set { SetValue(ExtendProperty, value); } }


		public ImageSource CheckedHoverImage
		{
			get { return (ImageSource)GetValue(CheckedHoverImageProperty); }
			set { SetValue(CheckedHoverImageProperty, value); }
		}
	}
}
