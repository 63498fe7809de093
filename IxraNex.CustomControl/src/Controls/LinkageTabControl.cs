/*
 * Keeps a TreeView menu and a ScrollViewer that hosts an ItemsControl in step. On load each leaf
 * menu entry is mapped to the position of one content item. Selecting an entry animates the scroll
 * offset to the summed heights of the items above that item. Manual scrolling selects the entry
 * whose item reaches the top. The flags isInScrolling and disableSelected keep the two directions
 * from setting each other off. OnApplyTemplate must run before any handler, since every handler
 * uses the three template parts it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
using IxraNex.CustomControl.Extension;
using System.Windows.Media.Animation;

namespace IxraNex.CustomControl.Controls
{
	/// <summary>
	/// Elements written inside the control in XAML go into Menus, so the side menu's TreeViewItems
	/// can be declared directly as its children.
	/// </summary>
	[System.Windows.Markup.ContentProperty("Menus")]
	[System.ComponentModel.DefaultProperty("Menus")]
	public class LinkageTabControl : Control
	{
		public static readonly DependencyProperty MenuBackgroundProperty =
					DependencyProperty.Register("MenuBackground", typeof(System.Windows.Media.Brush), typeof(LinkageTabControl), new PropertyMetadata(Brushes.Transparent));

		public static readonly DependencyProperty KeepVerticalOffsetWhenAddItemsProperty =
							DependencyProperty.Register("KeepVerticalOffsetWhenAddItems", typeof(bool), typeof(LinkageTabControl), new PropertyMetadata(false));

		public static readonly DependencyProperty MenuExtendContentProperty =
			DependencyProperty.Register("MenuExtendContent", typeof(object), typeof(LinkageTabControl), new PropertyMetadata(null));

		public static readonly DependencyProperty ItemTemplateProperty =
			DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LinkageTabControl), new PropertyMetadata(null));

		public static readonly DependencyProperty ItemSourceProperty =
								DependencyProperty.Register("ItemSource", typeof(System.Collections.IEnumerable), typeof(LinkageTabControl), new PropertyMetadata(null));

		public static readonly DependencyProperty MenusProperty =
								DependencyProperty.Register("Menus", typeof(List<TreeViewItem>), typeof(LinkageTabControl), new PropertyMetadata(new List<TreeViewItem>()));

		public static readonly DependencyProperty MenuWidthProperty =
					DependencyProperty.Register("MenuWidth", typeof(double), typeof(LinkageTabControl), new PropertyMetadata(0D));

		

		/// <summary>
		/// One animation is reused for every scroll; From and To are overwritten on each call. The
		/// circle ease-out makes it move fast at first and slow down near the target over half a
		/// second.
		/// </summary>
		private  DoubleAnimation doubleAnimation = new DoubleAnimation() { Duration = new Duration(TimeSpan.FromSeconds(0.5)), EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut } };

		private TreeView treeView;
		private ItemsControl itemsControl;
		private ScrollViewer scrollViewer;
		private bool hasLoaded;
		/// <summary>
		/// Maps each leaf menu entry to the index of its content item, numbered in menu order as
		/// Loaded walks Menus.
		/// </summary>
		private Dictionary<TreeViewItem, int> bindings = new Dictionary<TreeViewItem, int>();
		/// <summary>
		/// Set only while the scroll handler selects an entry, so Item_Selected ignores that
		/// selection.
		/// </summary>
		private bool disableSelected;
		private AnimationClock clock;
		/// <summary>
		/// Index of the section the user last picked, reused when the viewport is resized.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// True from the start of an animated scroll until it completes, so the scroll handler does
		/// not reselect entries while the animation moves the view.
		/// </summary>
		private bool isInScrolling;

		public LinkageTabControl()
		{
			Menus = new List<TreeViewItem>();
		}

		public double MenuWidth
		{
			get { return (double)GetValue(MenuWidthProperty); }
			set { SetValue(MenuWidthProperty, value); }
		}

		public List<TreeViewItem> Menus
		{
			get { return (List<TreeViewItem>)GetValue(MenusProperty); }
			set
			{
				SetValue(MenusProperty, value);
			}
		}

		public System.Collections.IEnumerable ItemSource
		{
			get { return (System.Collections.IEnumerable)GetValue(ItemSourceProperty); }
			set
			{
				SetValue(ItemSourceProperty, value);
			}
		}

		public Brush MenuBackground
		{
			get { return (Brush)GetValue(MenuBackgroundProperty); }
			set { SetValue(MenuBackgroundProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set
			{
				SetValue(ItemTemplateProperty, value);
			}
		}

		public object MenuExtendContent
		{
			get { return GetValue(MenuExtendContentProperty); }
			set { SetValue(MenuExtendContentProperty, value); }
		}

		public bool KeepVerticalOffsetWhenAddItems
		{
			get { return (bool)GetValue(KeepVerticalOffsetWhenAddItemsProperty); }
			set { SetValue(KeepVerticalOffsetWhenAddItemsProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			treeView = this.GetTemplateChild("Part_TreeView") as TreeView;
			itemsControl = this.GetTemplateChild("Part_ItemsControl") as ItemsControl;
			scrollViewer = this.GetTemplateChild("Part_ScrollViewer") as ScrollViewer;
			itemsControl.Loaded += ItemsControl_Loaded;
			itemsControl.Unloaded += ItemsControl_Unloaded;
			scrollViewer.SizeChanged += ScrollViewer_SizeChanged;
			itemsControl.SizeChanged += ItemsControl_SizeChanged;
		}

		private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Example: the content grows from 800 to 1000 while the offset is 300, so the view
			// scrolls to 500. Growth above the viewport then leaves the same content in view.
			if (KeepVerticalOffsetWhenAddItems)
			{
				var newOffset = scrollViewer.VerticalOffset + (e.NewSize.Height - e.PreviousSize.Height);
				scrollViewer.ScrollToVerticalOffset(newOffset);
			}
		}

		private async void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (bindings.Count == 0)
			{
				return;
			}
			// The 100 ms wait lets layout settle after the resize, so the heights summed in
			// ScrollToIndex are the new ones.
			await Task.Delay(100);
			// This is a reverse lookup in bindings: it finds the menu entry whose content index is
			// currentIndex.
			var current = bindings.FirstOrDefault(s => s.Value == currentIndex).Key;
			if (!current.IsSelected)
			{
				current.IsSelected = true;
			}
			ScrollToIndex(currentIndex);
		}

		private void ItemsControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Undoes the Loaded subscriptions so that a later Loaded does not attach the same
			// handlers a second time.
			scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
			doubleAnimation.Completed -= DoubleAnimation_Completed;
		}

		private void ItemsControl_Loaded(object sender, RoutedEventArgs e)
		{
			List<object> items = new List<object>();
			foreach (var item in itemsControl.Items)
			{
				items.Add(item);
			}
			int index = 0;
			List<TreeViewItem> remove = new List<TreeViewItem>();
			// Example: Menus [A with children a1 and a2, B] binds a1 to 0, a2 to 1 and B to 2. A
			// gets no index, so content item i belongs to the i-th leaf.
			foreach (TreeViewItem tempItem in Menus)
			{
				//item 可能被添加VirualizeItems容器
				if (tempItem.Parent != null && tempItem.Parent != treeView)
				{
					//禁止动态添加和删除Items
					remove.Add(tempItem);
				}
				else
				{
					// The Contains check lets Loaded run again without adding an entry twice.
					// Without it, bindings.Add would throw on the repeated key.
					if (!treeView.Items.Contains(tempItem))
					{
						treeView.Items.Add(tempItem);
						if (tempItem.Items.Count > 0)
						{
							foreach (var item in tempItem.Items)
							{
								// Children must be TreeViewItems; anything else casts to null, and
								// Add rejects a null key.
								TreeViewItem treeViewItem = item as TreeViewItem;
								bindings.Add(treeViewItem, index);
								treeViewItem.Selected += Item_Selected;
								index++;
							}
						}
						else
						{
							bindings.Add(tempItem, index);
							tempItem.Selected += Item_Selected;
							index++;
						}
					}
				}
			}
			// Entries are removed after the loop, because changing Menus while enumerating it
			// would throw.
			foreach (var item in remove)
			{
				Menus.Remove(item);
			}
			// Pixel scrolling rather than per-item scrolling makes VerticalOffset comparable with
			// the summed item heights used by ScrollToIndex.
			scrollViewer.CanContentScroll = false;
			scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
			doubleAnimation.Completed += DoubleAnimation_Completed;
			// Only the first load scrolls to the first section; later loads keep the current
			// position.
			if (!hasLoaded)
			{
				ScrollToIndex(0);
				hasLoaded = true;
			}
		}

		private void Item_Selected(object sender, RoutedEventArgs e)
		{
			if (!disableSelected)
			{
				if (clock != null)
				{
					// Halts an animation still running from an earlier selection before a new one
					// starts from the current offset.
					clock.Controller.Stop();
				}

				var item = sender as TreeViewItem;
				var index = bindings[item];
				currentIndex = index;
				ScrollToIndex(index);
			}
		}
		/// <summary>
		/// 滚动到指定索引的item
		/// </summary>
		/// <param name="index"></param>
		private void ScrollToIndex(int index)
		{
			//计算滚动的偏移
			double offset = 0;
			// Example: with item heights 120, 300 and 80, index 2 sums to 420. Every container up
			// to the target must already exist for its height to be read.
			for (int i = 0; i < index; i++)
			{
				var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
				offset += container.ActualHeight;
			}

			// Starting from the current offset keeps the motion continuous instead of jumping back
			// to a stale From value.
			doubleAnimation.From = scrollViewer.VerticalOffset;
			doubleAnimation.To = offset;
			clock = doubleAnimation.CreateClock();
			// The flag is raised before the clock is applied, so every ScrollChanged the animation
			// causes is ignored until Completed clears it.
			isInScrolling = true;
			scrollViewer.ApplyAnimationClock(ScrollViewerBehavior.VerticalOffsetProperty,clock );
			

		}

		private void DoubleAnimation_Completed(object sender, EventArgs e)
		{
			isInScrolling = false;
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			//如果是动画滚动 不作出反应
			if (isInScrolling)
			{
				return;
			}
			//判断当前的滚动值来选中item
			for (int i = 0; i < itemsControl.Items.Count; i++)
			{
				var itemPanel = (ContentPresenter)itemsControl.ItemContainerGenerator.ContainerFromIndex(i);
				if (itemPanel != null)
				{
					// The position is relative to the viewport, so the item whose bottom is still
					// below the viewport's top is the one at the top: with 100px items, offset 50
					// selects the first and offset 150 the second.
					var position = itemPanel.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
					if (position.Y + itemPanel.ActualHeight > 0)
					{
						var current = bindings.FirstOrDefault(s => s.Value == i).Key;
						// Selected is raised while IsSelected is being set, so the flag suppresses
						// Item_Selected, and with it a new animation, for exactly this assignment.
						disableSelected = true;
						current.IsSelected = true;
						disableSelected = false;
						// Only the first matching item is selected, so the entry nearest the top
						// wins.
						break;
					}
				}
			}
		}
	}
}
