/*
 * Stacks child controls from top to bottom, each with its own margin, and can size its own height
 * to fit them. AddChild records each control together with its margin, its size at that moment and
 * its origin. Measure stretches children recorded with width -1 to the layout's width and adds up
 * the visible heights and vertical margins. Arrange then places the visible children one under
 * another. Hidden children take no space, and Children returns the controls in the order they were
 * added.
 */
using System;
using System.Collections.Generic;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls
{
	public class StackLayout : Control
	{
		public StackLayout()
		{
			HitTestVisible = true;
			_layoutItems = new List<LayoutItem>();
		}

		public IEnumerable<Control> Children
		{
			get
			{
				foreach (var item in _layoutItems)
				{
					yield return item.Control;
				}
			}
		}

		public override void AddChild(Control control)
		{
			AddChild(control, Thickness.None);
		}

		public virtual void AddChild(Control control, Thickness margin)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			// Size and origin are captured when the child is added, so whether a child stretches
			// depends on its width at that moment, not on later changes.
			var layout = new LayoutParameters
			{
				Margin = margin,
				Size = control.Size,
				Origin = control.Origin,
			};

			var layoutItem = new LayoutItem(control, layout);
			_layoutItems.Add(layoutItem);

			base.AddChild(control);
		}

		public override void Measure()
		{
			var bounds = RenderBounds;
			var maxWidth = bounds.Width;

			var height = 0.0f;

			foreach (var layoutItem in _layoutItems)
			{
				if (layoutItem.Control.Visible)
				{
					if (layoutItem.LayoutParameters.Size.Width == -1)
					{
						// A child recorded with width -1 is stretched to the layout's width; its
						// height is kept.
						layoutItem.Control.Size = new Size(maxWidth, layoutItem.Control.Size.Height);
					}

					height += layoutItem.Control.Size.Height + layoutItem.LayoutParameters.Margin.Vertical;
				}
			}

			// For example, two 110-high children with top margins of 0 and 30 give a height of
			// 250.
			if (AutoSize)
			{
				this.Size = new Size(this.Size.Width, (int)height);
			}
		}

		public override void Arrange()
		{
			var bounds = RenderBounds;
			var maxWidth = bounds.Width;
			var currPosition = new Vector2(bounds.X, bounds.Y);

			foreach (var layoutItem in _layoutItems)
			{
				if (layoutItem.Control.Visible)
				{
					// X is the left edge plus the left margin plus the child's origin X times the
					// width. A child with an origin X of 0.5 is therefore anchored at the layout's
					// middle.
					var x = currPosition.X + layoutItem.LayoutParameters.Margin.Left + (layoutItem.LayoutParameters.Origin.X * maxWidth);
					var y = currPosition.Y + layoutItem.LayoutParameters.Margin.Top;

					layoutItem.Control.Position = new Vector2(x, y);

					// The next child starts below this child's height and its bottom margin.
					y += layoutItem.Control.Size.Height + layoutItem.LayoutParameters.Margin.Bottom;
					currPosition.Y = y;
				}
			}
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			return base.HandlePointerEvent(e);
		}

		public bool AutoSize;

		struct LayoutItem
		{
			internal Control Control;
			internal LayoutParameters LayoutParameters;

			public LayoutItem(Control control, LayoutParameters layout)
			{
				Control = control;
				LayoutParameters = layout;
			}
		}

		class LayoutParameters
		{
			public Thickness Margin;
			public Size Size;
			public Origin Origin;
		}

		private List<LayoutItem> _layoutItems;
	}
}
