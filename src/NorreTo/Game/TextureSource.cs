using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Manages loading and unloading of a texture asset.
    /// </summary>
    /// <remarks>
    /// This object ensures that only one instance of a texture is loaded at once,
    /// unloads any loaded texture when re-loading, and unloads a loaded texture when
    /// released.
    /// </remarks>
    internal sealed class TextureSource
    {
        /// <summary>
        /// The asset manager used to load the texture.
        /// </summary>
        private AssetManager _assetManager;

        /// <summary>
        /// The resource path that identified the loaded texture.
        /// </summary>
        private string _resourcePath;

        /// <summary>
        /// The loaded texture.
        /// </summary>
        private TextureAsset _texture;

        /// <summary>
        /// Creates a new instance of the <see cref="TextureSource"/> class.
        /// </summary>
        /// <param name="assetManager">The <see cref="AssetManager"/> object to use to load the texture.</param>
        public TextureSource(AssetManager assetManager)
        {
            if (assetManager == null) throw new ArgumentNullException(nameof(assetManager));
            _assetManager = assetManager;
        }

        /// <summary>
        /// Gets the currently loaded texture.
        /// </summary>
        public TextureAsset Texture => _texture;

        /// <summary>
        /// Loads the specified texture.
        /// </summary>
        /// <param name="resourcePath">The resource identifier for the texture to load.</param>
        /// <remarks>
        /// Releases a loaded texture that does not match the requested <paramref name="resourcePath"/>
        /// and configures this object to hold the newly loaded texture. If the specified
        /// resource is already held by this object, this method takes no action.
        /// </remarks>
        public void Load(string resourcePath)
        {
            // Ordinal string comparison. Repeating the current path, or passing null when nothing
            // is held, does nothing.
            if (resourcePath != _resourcePath)
            {
                // Unload the currently held texture, if any.
                var currentTexture = _texture;
                if (currentTexture != null)
                {
                    // The field is cleared before Unload so Texture never hands out the texture
                    // being released.
                    _texture = null;
                    currentTexture.Unload();
                }

                // A null path only releases. Both fields end up null so any later non-null path
                // loads.
                if (resourcePath == null)
                {
                    _texture = null;
                    _resourcePath = null;
                    return;
                }

                // Load the new texture.
                _texture = _assetManager.LoadTexture(resourcePath);
                _resourcePath = resourcePath;
            }
        }

        /// <summary>
        /// Unloads a loaded texture.
        /// </summary>
        /// <remarks>
        /// Releases any managed resources held by this object.
        /// </remarks>
        public void Unload()
        {
            // Releasing goes through Load(null) so the unload logic lives in one place.
            Load(null);
        }
    }
}
