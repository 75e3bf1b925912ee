using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that shows one page at a time, of the <see cref="FlipViewItem"/> children added
	/// to it, and moves between them when the pointer swipes sideways.
	/// </summary>
	public class FlipView : Control
	{
		/// <summary>
		/// The distance, in pixels, that a pointer moves before it drags the pages.
		/// </summary>
		private const float DragThreshold = 10.0f;

		/// <summary>
		/// The time a page takes to slide into place.
		/// </summary>
		private static readonly TimeSpan ScrollDuration = TimeSpan.FromMilliseconds(250);

		/// <summary>
		/// Initializes a new instance of <see cref="FlipView"/>.
		/// </summary>
		public FlipView()
		{
			HitTestVisible = true;
			Clip = true;
			_offsetAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut)) { ValueChanged = value => _offset = value };
		}

		/// <summary>
		/// Occurs when another page becomes the selected page.
		/// </summary>
		public event EventHandler<FlipViewNavigationEventArgs> NavigatedToPage;

		/// <summary>
		/// Gets or sets the height of the strip under the pages that shows the page indicator.
		/// </summary>
		public int IndicatorHeight { get; set; }

		/// <summary>
		/// Gets or sets the mark of the selected page in the indicator.
		/// </summary>
		public TextureAsset IndicatorTexture { get; set; }

		/// <summary>
		/// Gets or sets the mark of the other pages in the indicator.
		/// </summary>
		public TextureAsset UnselectedIndicatorTexture { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the page indicator is shown.
		/// </summary>
		public bool ShowIndicator { get; set; }

		/// <summary>
		/// Gets or sets the space between two pages.
		/// </summary>
		public int ItemGutter { get; set; }

		/// <summary>
		/// Gets the index of the selected page.
		/// </summary>
		public int SelectedPageIndex { get; private set; }

		/// <inheritdoc/>
		public override void AddChild(Control control)
		{
			base.AddChild(control);
			if (control is FlipViewItem item)
			{
				_pages.Add(item);
			}
		}

		/// <summary>
		/// Slides to a page.
		/// </summary>
		/// <param name="index">The index of the page.</param>
		public void ScrollToPage(int index)
		{
			ScrollToPage(index, ScrollDuration);
		}

		/// <summary>
		/// Moves to a page over a duration; <see cref="TimeSpan.Zero"/> moves at once.
		/// </summary>
		/// <param name="index">The index of the page.</param>
		/// <param name="duration">The time the move takes.</param>
		public void ScrollToPage(int index, TimeSpan duration)
		{
			index = Math.Clamp(index, 0, Math.Max(0, _pages.Count - 1));
			var target = -index * PageStride;
			if (duration <= TimeSpan.Zero)
			{
				_offsetAnimation.Stop();
				_offset = target;
			}
			else
			{
				_offsetAnimation.Start(_offset, target, TimeSpan.Zero, duration);
			}

			if (index != SelectedPageIndex)
			{
				SelectedPageIndex = index;
				NavigatedToPage?.Invoke(this, new FlipViewNavigationEventArgs());
			}
		}

		/// <inheritdoc/>
		public override void Measure()
		{
			base.Measure();

			var size = PageSize;
			foreach (var page in _pages)
			{
				page.Size = size;
			}
		}

		/// <inheritdoc/>
		public override void Arrange()
		{
			base.Arrange();
			if (!_offsetAnimation.IsRunning && !_isDragging)
			{
				_offset = -SelectedPageIndex * PageStride;
			}

			PlacePages();
		}

		/// <inheritdoc/>
		public override void Update(GameTime gameTime)
		{
			_offsetAnimation.Update(gameTime);
			PlacePages();
			base.Update(gameTime);
		}

		/// <inheritdoc/>
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			switch (e.State)
			{
				case PointerEventState.Began:
					_dragPointerId = e.PointerId;
					_dragStart = e.GetPosition(this).X;
					_dragOffsetStart = _offset;
					_isDragPossible = true;
					_isDragging = false;
					base.HandlePointerEvent(e);
					return true;

				case PointerEventState.Moved:
					if (_isDragPossible && e.PointerId == _dragPointerId)
					{
						var delta = e.GetPosition(this).X - _dragStart;
						if (!_isDragging && Math.Abs(delta) > DragThreshold)
						{
							_isDragging = true;
							_offsetAnimation.Stop();
							CapturePointer(e.PointerId);
						}

						if (_isDragging)
						{
							_offset = _dragOffsetStart + delta;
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
							// A swipe of a quarter of a page moves to the next page in its direction.
							var delta = _offset - _dragOffsetStart;
							var index = SelectedPageIndex;
							if (delta < -PageSize.Width / 4)
							{
								index++;
							}
							else if (delta > PageSize.Width / 4)
							{
								index--;
							}

							ScrollToPage(index);
							return true;
						}
					}

					return base.HandlePointerEvent(e);
			}

			return base.HandlePointerEvent(e);
		}

		/// <inheritdoc/>
		public override void HandlePointerLost()
		{
			_isDragPossible = false;
			if (_isDragging)
			{
				_isDragging = false;
				ScrollToPage(SelectedPageIndex);
			}
		}

		/// <inheritdoc/>
		public override void DrawForeground(DrawContext context, GameTime gameTime)
		{
			base.DrawForeground(context, gameTime);

			if (!ShowIndicator || _pages.Count == 0 || IndicatorTexture == null || UnselectedIndicatorTexture == null)
			{
				return;
			}

			// The marks are spaced one and a half marks apart and centred in the strip.
			var spacing = IndicatorTexture.Width * 1.5f;
			var x = Size.Width * 0.5f - spacing * (_pages.Count - 1) * 0.5f;
			var y = Size.Height - IndicatorHeight * 0.5f;
			for (var i = 0; i < _pages.Count; i++)
			{
				var texture = i == SelectedPageIndex ? IndicatorTexture : UnselectedIndicatorTexture;
				context.DrawTexture(texture, new Vector2(x + i * spacing, y), Color.White, Angle.Zero, Origin.Center);
			}
		}

		private Size PageSize
		{
			get { return new Size(Size.Width, ShowIndicator ? Size.Height - IndicatorHeight : Size.Height); }
		}

		private float PageStride
		{
			get { return Size.Width + ItemGutter; }
		}

		private void PlacePages()
		{
			for (var i = 0; i < _pages.Count; i++)
			{
				_pages[i].Position = new Vector2(_offset + i * PageStride, 0.0f);
			}
		}

		private readonly List<FlipViewItem> _pages = new List<FlipViewItem>();
		private readonly FloatAnimation _offsetAnimation;
		private float _offset;
		private int _dragPointerId;
		private float _dragStart;
		private float _dragOffsetStart;
		private bool _isDragPossible;
		private bool _isDragging;
	}
}
