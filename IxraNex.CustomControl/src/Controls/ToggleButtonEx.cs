/*
 * Adds to ToggleButton normal and checked pairs of background, border brush, foreground brush and
 * font weight, plus a corner radius, as dependency properties that styles can bind to. Its only
 * behaviour is horizontally centring a ToolTip object on the button each time the tooltip opens.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;

namespace IxraNex.CustomControl.Controls
{
	public class ToggleButtonEx : ToggleButton
	{
		/// <summary>
		/// Both weights default to Regular, so checked and unchecked text look the same until one
		/// of them is set.
		/// </summary>
		public static readonly DependencyProperty CheckedFontWeightProperty =
			DependencyProperty.Register("CheckedFontWeight", typeof(FontWeight), typeof(ToggleButtonEx), new PropertyMetadata(FontWeights.Regular));

		public static readonly DependencyProperty NormalFontWeightProperty =
			DependencyProperty.Register("NormalFontWeight", typeof(FontWeight), typeof(ToggleButtonEx), new PropertyMetadata(FontWeights.Regular));


		/// <summary>
		/// Every brush pair defaults to Transparent rather than null, so an unset state paints
		/// nothing instead of leaving a missing value.
		/// </summary>
		public static readonly DependencyProperty CheckedBackgroundProperty =
			DependencyProperty.Register("CheckedBackground", typeof(System.Windows.Media.Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		public static readonly DependencyProperty NormalBackgroundProperty =
			DependencyProperty.Register("NormalBackground", typeof(System.Windows.Media.Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		/// <summary>
		/// The default radius of 0 gives square corners.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ToggleButtonEx), new PropertyMetadata(new CornerRadius(0)));

		public static readonly DependencyProperty CheckedBorderBrushProperty =
				DependencyProperty.Register("CheckedBorderBrush", typeof(System.Windows.Media.Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		public static readonly DependencyProperty NormalBorderBrushProperty =
							DependencyProperty.Register("NormalBorderBrush", typeof(System.Windows.Media.Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		public static readonly DependencyProperty NormalColorProperty =
			DependencyProperty.Register("NormalColor", typeof(Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		public static readonly DependencyProperty CheckedColorProperty =
			DependencyProperty.Register("CheckedColor", typeof(Brush), typeof(ToggleButtonEx), new PropertyMetadata(Brushes.Transparent));

		public System.Windows.Media.Brush CheckedColor
		{
			get { return (System.Windows.Media.Brush)GetValue(CheckedColorProperty); }
			set { SetValue(CheckedColorProperty, value); }
		}

		public System.Windows.Media.Brush NormalColor
		{
			get { return (System.Windows.Media.Brush)GetValue(NormalColorProperty); }
			set { SetValue(NormalColorProperty, value); }
		}

		public System.Windows.Media.Brush NormalBorderBrush
		{
			get { return (System.Windows.Media.Brush)GetValue(NormalBorderBrushProperty); }
			set { SetValue(NormalBorderBrushProperty, value); }
		}

		public FontWeight NormalFontWeight
		{
			get { return (FontWeight)GetValue(NormalFontWeightProperty); }
			set { SetValue(NormalFontWeightProperty, value); }
		}

		public FontWeight CheckedFontWeight
		{
			get { return (FontWeight)GetValue(CheckedFontWeightProperty); }
			set { SetValue(CheckedFontWeightProperty, value); }
		}


		public System.Windows.Media.Brush NormalBackground
		{
			get { return (System.Windows.Media.Brush)GetValue(NormalBackgroundProperty); }
			set { SetValue(NormalBackgroundProperty, value); }
		}

		public System.Windows.Media.Brush CheckedBackground
		{
			get { return (System.Windows.Media.Brush)GetValue(CheckedBackgroundProperty); }
			set { SetValue(CheckedBackgroundProperty, value); }
		}

		public System.Windows.Media.Brush CheckedBorderBrush
		{
			get { return (System.Windows.Media.Brush)GetValue(CheckedBorderBrushProperty); }
			set { SetValue(CheckedBorderBrushProperty, value); }
		}

		public System.Windows.CornerRadius CornerRadius
		{
			get { return (System.Windows.CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		protected override void OnToolTipOpening(ToolTipEventArgs e)
		{
			// Centring happens only when ToolTip holds a ToolTip instance. Plain text or other
			// content is wrapped by WPF in its own tooltip, the cast then yields null, and the
			// offset is left alone.
			ToolTip tooltip = this.ToolTip as ToolTip;
			if (tooltip != null)
			{
				// Measuring with unbounded space fills in DesiredSize before the tooltip is first
				// shown, when it has not yet been laid out.
				tooltip.Measure(new Size(Double.MaxValue, Double.MaxValue));
				// The offset is half the width difference. A 100-wide button with a 160-wide
				// tooltip gives -30, moving the tooltip 30 units left of where its placement puts
				// it. When that spot is the button's left edge, the two centres line up.
				tooltip.HorizontalOffset = (this.ActualWidth - tooltip.DesiredSize.Width) / 2;
			}
			// The base call comes after the adjustment, so handlers of the ToolTipOpening event
			// already see the new offset.
			base.OnToolTipOpening(e);
		}
	}
}
