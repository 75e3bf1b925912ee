namespace NorreTo.Content
{
	/// <summary>
	/// A named piece of content that can be loaded and released again.
	/// </summary>
	public abstract class Asset
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Asset"/>.
		/// </summary>
		/// <param name="name">The asset name, relative to the content root.</param>
		protected Asset(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Gets the asset name, relative to the content root.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets a value indicating whether the asset is loaded.
		/// </summary>
		public abstract bool IsLoaded { get; }

		/// <summary>
		/// Loads the asset. Does nothing when it is loaded already.
		/// </summary>
		public abstract void Load();

		/// <summary>
		/// Releases the loaded asset. It can be loaded again.
		/// </summary>
		public abstract void Unload();
	}
}
