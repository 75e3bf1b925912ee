using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that shows part of its <see cref="Content"/> and scrolls it when the pointer drags.
	/// </summary>
	/// <remarks>
	/// The size of the content is the extent that can be scrolled, and its position is the
	/// scroll offset, zero or negative.
	/// </remarks>
	public class ScrollView : Control
	{
		/// <summary>
		/// The distance, in pixels, that a pointer moves before it scrolls.
		/// </summary>
		private const float DragThreshold = 10.0f;

		/// <summary>
		/// The width of a scroll bar.
		/// </summary>
		internal const int ScrollBarWidth = 6;

		/// <summary>
		/// Initializes a new instance of <see cref="ScrollView"/>.
		/// </summary>
		public ScrollView()
			: this(new Control { HitTestVisible = true })
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="ScrollView"/> with its content.
		/// </summary>
		internal ScrollView(Control content)
		{
			HitTestVisible = true;
			Clip = true;
			ShowScrollbars = true;
			ShowTouchScrollbars = true;
			Content = content;
			AddChild(content);
		}

		/// <summary>
		/// Gets the control that is scrolled.
		/// </summary>
		public Control Content { get; }

		/// <summary>
		/// Gets or sets a value indicating whether a scroll bar shows while the content can scroll.
		/// </summary>
		public bool ShowScrollbars { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether a scroll bar shows while the pointer drags the content.
		/// </summary>
		public bool ShowTouchScrollbars { get; set; }

		/// <summary>
		/// Gets or sets the distance of one step of scrolling.
		/// </summary>
		public Vector2 SmallIncrement { get; set; }

		/// <summary>
		/// Scrolls back to the top-left corner of the content.
		/// </summary>
		public void Reset()
		{
			Content.Position = Vector2.Zero;
		}

		/// <summary>
		/// Scrolls to the bottom of the content.
		/// </summary>
		public void ScrollToBottom()
		{
			Content.Position = new Vector2(Content.Position.X, Math.Min(0, Size.Height - Content.Size.Height));
		}

		/// <inheritdoc/>
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			switch (e.State)
			{
				case PointerEventState.Began:
					_dragPointerId = e.PointerId;
					_dragStart = e.GetPosition(this);
					_dragContentStart = Content.Position;
					_isDragPossible = true;
					_isDragging = false;
					// The content sees the touch too; the drag starts only once the pointer moves.
					base.HandlePointerEvent(e);
					return true;

				case PointerEventState.Moved:
					if (_isDragPossible && e.PointerId == _dragPointerId)
					{
						var delta = e.GetPosition(this) - _dragStart;
						if (!_isDragging && delta.Length() > DragThreshold)
						{
							_isDragging = true;
							CapturePointer(e.PointerId);
						}

						if (_isDragging)
						{
							ScrollTo(_dragContentStart + delta);
							return true;
						}
					}

					return base.HandlePointerEvent(e);

				case PointerEventState.Ended:
					if (_isDragPossible && e.PointerId == _dragPointerId)
					{
						_isDragPossible = false;
						ReleasePointer(e.PointerId);
						if (_isDragging)
						{
							_isDragging = false;
							return true;
						}

						base.HandlePointerEvent(e);
						OnTap(e);
						return true;
					}

					return base.HandlePointerEvent(e);
			}

			return base.HandlePointerEvent(e);
		}

		/// <inheritdoc/>
		public override void HandlePointerLost()
		{
			_isDragPossible = false;
			_isDragging = false;
		}

		/// <inheritdoc/>
		public override void Arrange()
		{
			base.Arrange();
			// The offset stays inside the content when the sizes change.
			ScrollTo(Content.Position);
		}

		/// <inheritdoc/>
		public override void DrawForeground(DrawContext context, GameTime gameTime)
		{
			base.DrawForeground(context, gameTime);

			var contentHeight = Content.Size.Height;
			if (contentHeight > Size.Height && (ShowScrollbars || (ShowTouchScrollbars && _isDragging)))
			{
				var length = Size.Height * Size.Height / contentHeight;
				var top = -Content.Position.Y * Size.Height / contentHeight;
				context.DrawRectangle(new Rectangle(Size.Width - ScrollBarWidth, (int)top, ScrollBarWidth, length), ForegroundColor * 0.5f);
			}
		}

		/// <summary>
		/// Called when the pointer is lifted without having scrolled.
		/// </summary>
		/// <param name="e">The event data.</param>
		internal virtual void OnTap(PointerEventArgs e)
		{
		}

		/// <summary>
		/// Moves the content to an offset, kept inside the content.
		/// </summary>
		private void ScrollTo(Vector2 position)
		{
			var minimum = new Vector2(Math.Min(0, Size.Width - Content.Size.Width), Math.Min(0, Size.Height - Content.Size.Height));
			Content.Position = Vector2.Clamp(position, minimum, Vector2.Zero);
		}

		private int _dragPointerId;
		private Vector2 _dragStart;
		private Vector2 _dragContentStart;
		private bool _isDragPossible;
		private bool _isDragging;
	}
}
