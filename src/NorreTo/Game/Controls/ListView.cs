using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A scrolling list that draws the items of a collection one under the other.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public abstract class ListView<T> : ScrollView
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ListView{T}"/>.
		/// </summary>
		protected ListView()
			: base(new ItemsPresenter())
		{
			((ItemsPresenter)Content).ListView = this;
			TapInterval = TimeSpan.FromMilliseconds(500);
		}

		/// <summary>
		/// Occurs when an item is tapped.
		/// </summary>
		public event EventHandler<ListViewItemTappedEventArgs<T>> ItemTapped;

		/// <summary>
		/// Gets or sets the height of an item.
		/// </summary>
		public int ItemHeight { get; set; }

		/// <summary>
		/// Gets or sets the padding of the items, for the items to use.
		/// </summary>
		public Thickness ItemPadding { get; set; }

		/// <summary>
		/// Gets or sets the least time between two taps that are reported.
		/// </summary>
		public TimeSpan TapInterval { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the items leave room for the scroll bar.
		/// </summary>
		public bool IsScrollBarPaddingEnabled { get; set; }

		/// <summary>
		/// Gets or sets an action invoked for each item on each update.
		/// </summary>
		public Action<T, GameTime> UpdateItem { get; set; }

		/// <summary>
		/// Gets a value indicating whether the list has items.
		/// </summary>
		public bool HasItems
		{
			get { return _items != null && _items.Count > 0; }
		}

		/// <summary>
		/// Shows the items of a collection, and follows its changes.
		/// </summary>
		/// <param name="datasource">The collection.</param>
		public virtual void Bind(ObservableCollection<T> datasource)
		{
			if (_items != null)
			{
				_items.CollectionChanged -= Items_CollectionChanged;
			}

			_items = datasource;
			if (_items != null)
			{
				_items.CollectionChanged += Items_CollectionChanged;
			}

			Reset();
			InvalidateLayout();
		}

		/// <summary>
		/// Stops showing the items.
		/// </summary>
		public void Clear()
		{
			Bind(null);
		}

		/// <summary>
		/// Returns the item at an index.
		/// </summary>
		public T GetItemAt(int index)
		{
			return _items[index];
		}

		/// <summary>
		/// Measures each item and sizes the content to hold them all.
		/// </summary>
		public override void Measure()
		{
			base.Measure();

			var height = 0;
			if (_items != null)
			{
				for (var i = 0; i < _items.Count; i++)
				{
					MeasureItem(_items[i]);
					height += GetItemHeightAt(i);
				}
			}

			Content.Size = new Size(Size.Width, height);
		}

		/// <inheritdoc/>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			var updateItem = UpdateItem;
			if (updateItem != null && _items != null)
			{
				foreach (var item in _items)
				{
					updateItem(item, gameTime);
				}
			}
		}

		/// <summary>
		/// Draws an item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		/// <param name="bounds">The rectangle of the item, in the coordinates of the scrolled content.</param>
		/// <param name="scale">The scale to draw the item with.</param>
		protected abstract void DrawItem(T item, DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale);

		/// <summary>
		/// Measures an item before the list is laid out.
		/// </summary>
		/// <param name="item">The item.</param>
		protected virtual void MeasureItem(T item)
		{
		}

		/// <summary>
		/// Returns the height of the item at an index.
		/// </summary>
		protected virtual int GetItemHeightAt(int index)
		{
			return ItemHeight;
		}

		/// <summary>
		/// Raises <see cref="ItemTapped"/>.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnTapped(ListViewItemTappedEventArgs<T> e)
		{
			ItemTapped?.Invoke(this, e);
		}

		/// <inheritdoc/>
		internal override void OnTap(PointerEventArgs e)
		{
			var now = DateTime.UtcNow;
			if (_items == null || now - _lastTapTime < TapInterval)
			{
				return;
			}

			var y = e.GetPosition(Content).Y;
			var top = 0;
			for (var i = 0; i < _items.Count; i++)
			{
				var height = GetItemHeightAt(i);
				if (y >= top && y < top + height)
				{
					_lastTapTime = now;
					OnTapped(new ListViewItemTappedEventArgs<T>(_items[i], e.GetPosition(this)));
					return;
				}

				top += height;
			}
		}

		private void DrawItems(DrawContext context, GameTime gameTime)
		{
			if (_items == null)
			{
				return;
			}

			var width = IsScrollBarPaddingEnabled ? Size.Width - ScrollBarWidth : Size.Width;
			var top = 0;
			for (var i = 0; i < _items.Count; i++)
			{
				var height = GetItemHeightAt(i);
				// Only the items inside the view are drawn.
				if (top + height + Content.Position.Y > 0 && top + Content.Position.Y < Size.Height)
				{
					DrawItem(_items[i], context, gameTime, new Rectangle(0, top, width, height), Vector2.One);
				}

				top += height;
			}
		}

		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			InvalidateLayout();
		}

		/// <summary>
		/// The scrolled content, which draws the items.
		/// </summary>
		private sealed class ItemsPresenter : Control
		{
			public ListView<T> ListView;

			public ItemsPresenter()
			{
				HitTestVisible = true;
			}

			public override void Draw(DrawContext context, GameTime gameTime)
			{
				base.Draw(context, gameTime);
				ListView.DrawItems(context, gameTime);
			}
		}

		private ObservableCollection<T> _items;
		private DateTime _lastTapTime = DateTime.MinValue;
	}
}
