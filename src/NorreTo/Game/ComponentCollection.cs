using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// NOTE: This class is http://en.wikipedia.org/wiki/Thread_safety safe for concurrent updates, but 
	/// it must not be concurrently updated while drawing.
	/// </summary>
	public sealed class ComponentCollection
	{

		/// <summary>
		/// Initializes a new instance of <see cref="ComponentCollection"/>.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store.</param>
		public ComponentCollection(int capacity = 0)
		{
			if (capacity == 0)
			{
				_components = new List<Component>();
			}
			else
			{
				_components = new List<Component>(capacity);
			}
			// An empty snapshot lets Update run before anything is added.
			_snapshot = new Component[0];
		}

		/// <summary>
		/// Adds the specified <see cref="Component"/> to the end of the collection.
		/// </summary>
		/// <param name="component">The element to add.</param>
		public void Add(Component component)
		{
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}

			lock (_syncObject)
			{
				// Duplicates are not checked, so a component added twice is updated twice per
				// pass.
				_components.Add(component);
				_isDirty = true;
			}
		}

		/// <summary>
		/// Removes the first occurrence of the specified <see cref="Component"/> from the collection.
		/// </summary>
		/// <param name="component">The element to remove.</param>
		public bool Remove(Component component)
		{
			var result = false;
			lock (_syncObject)
			{
				// When the component is absent, nothing changes and the snapshot is kept.
				result = _components.Remove(component);
				if (result)
				{
					_isDirty = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Removes all <see cref="Component"/> from the collection.
		/// </summary>
		public void Clear()
		{
			lock (_syncObject)
			{
				_components.Clear();
				_isDirty = true;
			}
		}

		/// <summary>
		/// Creates a snapshot of the underlying list, if it has been changed since
		/// the last snapshot was taken.
		/// </summary>
		private void Snapshot()
		{
			// The unlocked check skips locking on frames with no change. It is repeated inside the
			// lock because another thread may have taken the snapshot meanwhile.
			if (_isDirty)
			{
				lock (_syncObject)
				{
					if (_isDirty)
					{
						// Update walks this copy, so an Add or Remove during the loop, even from a
						// component's own Update, takes effect on the next Update. A component
						// removed mid-pass is still updated this pass.
						_snapshot = _components.ToArray();
						_isDirty = false;
					}
				}
			}
		}

		/// <summary>
		/// Updates all <see cref="Component"/> elements in the collection.
		/// </summary>
		/// <param name="gameTime">Time elapsed since the last frame.</param>
		public void Update(GameTime gameTime)
		{
			Snapshot();

			foreach (Component component in _snapshot)
			{
				component.Update(gameTime);
			}
		}

		/// <summary>
		/// The underlying collection of <see cref="Component"/> elements, which can be safely modified
		/// while the snapshot is being iterated.
		/// </summary>
		private List<Component> _components;

		/// <summary>
		/// Provides a copy of the underlying <see cref="_components"/> collection against
		/// which iterations can be performed safely.
		/// </summary>
		private IEnumerable<Component> _snapshot;

		/// <summary>
		/// Indicates whether the <see cref="_snapshot"/> collection is outdated.
		/// </summary>
		private bool _isDirty;

		/// <summary>
		/// Used to synchonize access to the collection.
		/// </summary>
		private readonly object _syncObject = new object();
	}
}
