/*
 * Rebuilds a bitmap font from a content stream. It reads a texture count and that many texture
 * names, loading each texture through the reader's content manager relative to the font asset's
 * own folder. It then reads a line height and a glyph count, followed by nine integers per glyph,
 * and builds a dictionary of glyph regions keyed by character code. Each glyph's texture index
 * refers to a position in the texture list built in the first loop, so the two parts of the stream
 * must agree.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

namespace NorreTo.Game.Fonts
{
    /// <summary>
    /// Reads a serialized <see cref="BitmapFont"/>.
    /// </summary>
    public sealed class BitmapFontReader : ContentTypeReader<BitmapFont>
    {
        protected override BitmapFont Read(ContentReader reader, BitmapFont existingInstance)
        {
            var textureCount = reader.ReadInt32();

            var textureNames = new List<string>(textureCount);
            var textures = new List<Texture2D>(textureCount);

            for (var i = 0; i < textureCount; ++i)
            {
                var textureName = reader.ReadString();
                // The texture name is stored relative to the font asset, so it is resolved against
                // the asset's directory before loading.
                textures.Add(reader.ContentManager.Load<Texture2D>(GetRelativeAssetName(reader, textureName)));
                textureNames.Add(textureName);
            }

            var lineHeight = reader.ReadInt32();
            var glyphCount = reader.ReadInt32();
            var regions = new Dictionary<int, BitmapFontRegion>();

            for (var i = 0; i < glyphCount; ++i)
            {
                var character = reader.ReadInt32();
                var textureIndex = reader.ReadInt32();

                var left = reader.ReadInt32();
                var top = reader.ReadInt32();
                var width = reader.ReadInt32();
                var height = reader.ReadInt32();

                var xOffset = reader.ReadInt32();
                var yOffset = reader.ReadInt32();
                var xAdvance = reader.ReadInt32();

                var sourceRectangle = new Microsoft.Xna.Framework.Rectangle(left, top, width, height);

                // A repeated character code overwrites the earlier region. A texture index outside
                // the loaded list makes the indexer throw.
                regions[character] = new BitmapFontRegion(textures[textureIndex], sourceRectangle, character, xOffset, yOffset, xAdvance);
            }

            return new BitmapFont(textures, regions, lineHeight);
        }

        private static string GetRelativeAssetName(ContentReader contentReader, string relativeName)
        {
            // Backslashes become forward slashes before shortening, because ShortenRelativePath
            // only matches "/../".
            return ShortenRelativePath(RemoveExtension(Path.Combine(Path.GetDirectoryName(contentReader.AssetName), relativeName).Replace('\\', '/')));
        }


        private static string RemoveExtension(string path)
        {
            // A null extension strips the extension, and any trailing dots are then trimmed.
            return Path.ChangeExtension(path, null).TrimEnd('.');
        }

        private static string ShortenRelativePath(string relativePath)
        {
            // Each pass removes one "dir/../" pair. For example, in "fonts/ui/../img/a" the match
            // is at 8 and the previous '/' is at 5. Removing 6 characters from 6 drops "ui/../"
            // and leaves "fonts/img/a".
            for (int index = relativePath.IndexOf("/../", StringComparison.Ordinal); index != -1; index = relativePath.IndexOf("/../", StringComparison.Ordinal))
            {
                int startOfRemovePosition = relativePath.LastIndexOf('/', index - 1) + 1;
                relativePath = relativePath.Remove(startOfRemovePosition, index + 4 - startOfRemovePosition);
            }

            return relativePath;
        }
    }
}
