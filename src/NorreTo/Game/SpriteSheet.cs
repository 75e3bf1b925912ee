/*
 * Builds a sprite sheet from a texture resource and a companion text file with the same name and a
 * ".txt" extension. That file describes one named frame per line. Frames are parsed once in Create
 * into a name-keyed dictionary. The three Create methods look a frame up by name and pass its
 * rectangles to the texture, throwing when the name is absent. Load and Unload forward to the
 * texture and track IsLoaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NorreTo.Game
{
    /// <summary>
    /// Represents a packed set of sprite images within a texture.
    /// </summary>
    public sealed class SpriteSheet
    {
        /// <summary>
        /// SourceRectangle is the trimmed image inside the texture. UntrimmedRectangle places the
        /// sprite's full original bounds relative to that trimmed image.
        /// </summary>
        private struct Frame
        {
            public static readonly Frame Empty = new Frame();

            public Microsoft.Xna.Framework.Rectangle SourceRectangle;
            public Microsoft.Xna.Framework.Rectangle UntrimmedRectangle;
        }

        private Dictionary<string, Frame> _frames;

        public readonly TextureAsset Texture;

        private SpriteSheet(TextureAsset textureAsset, Dictionary<string, Frame> frames)
        {
            if (textureAsset == null) throw new ArgumentNullException(nameof(textureAsset));
            if (frames == null) throw new ArgumentNullException(nameof(frames));

            this.Texture = textureAsset;
            _frames = frames;
        }

        public static SpriteSheet Create(AssetManager assetManager, string resourceId)
        {
            // The texture is registered with premultiplied alpha.
            var texture = assetManager.AddTexture(resourceId, premultiplyAlpha: true);
            // For example, "sprites/ui.png" reads its frame data from "sprites/ui.txt".
            var frameDataPath = Path.ChangeExtension(resourceId, "txt");
            ReadSpriteSheetData(assetManager, frameDataPath, out var frames);

            return new SpriteSheet(texture, frames);
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// A name absent from the data file throws a general Exception that carries the name.
        /// </summary>
        public TextureAsset CreateSprite(string name)
        {
            if (!_frames.TryGetValue(name, out var frame))
                throw new Exception(FormattableString.Invariant($"Sprite frame not found. ({name})"));

            return Texture.CreateSprite(name, frame.SourceRectangle, frame.UntrimmedRectangle);
        }

        public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Thickness capInsets)
        {
            if (!_frames.TryGetValue(name, out var frame))
                throw new Exception(FormattableString.Invariant($"Sprite frame not found. ({name})"));

            return Texture.CreateScale9TextureDrawInfo(name, frame.SourceRectangle, frame.UntrimmedRectangle, capInsets);
        }

        public Scale9TextureAsset CreateScale9Texture(string name, Thickness capInsets)
        {
            if (!_frames.TryGetValue(name, out var frame))
                throw new Exception(FormattableString.Invariant($"Sprite frame not found. ({name})"));

            return Texture.CreateScale9Texture(name, frame.SourceRectangle, frame.UntrimmedRectangle, capInsets);
        }

        public void Load()
        {
            Texture.Load();
            this.IsLoaded = true;
        }

        public void Unload()
        {
            // Texture is never null after construction, and the null check only guards the call.
            this.Texture?.Unload();
            this.IsLoaded = false;
        }

        private static void ReadSpriteSheetData(AssetManager assetManager, string resourceId, out Dictionary<string, Frame> frames)
        {
            // A line holds nine fields: the frame name followed by eight integers.
            const int FIELD_COUNT = 9;
            var delimiters = new[] { ',' };

            frames = new Dictionary<string, Frame>();

            using (var stream = assetManager.OpenContentStream(resourceId))
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();

                    // Empty lines and lines starting with "$" are skipped.
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("$"))
                    {
                        // Fields are split on commas without trimming. Fewer than nine fields
                        // throws, extra fields are ignored, and int.Parse with the invariant
                        // culture throws on anything that is not an integer.
                        var fields = line.Split(delimiters);
                        var name = fields[0];

                        var parameters = new int[FIELD_COUNT - 1];

                        for (var i = 0; i < FIELD_COUNT - 1; ++i)
                        {
                            parameters[i] = int.Parse(fields[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                        }

                        // Fields 4 and 5 are the trimmed image's offset inside the original, and 6
                        // and 7 are the original size. For "hero,10,20,30,40,2,3,34,46", the
                        // source is (10,20,30,40) and the untrimmed rectangle is (8,17,34,46).
                        var frame = new Frame
                        {
                            SourceRectangle = new Microsoft.Xna.Framework.Rectangle(parameters[0], parameters[1], parameters[2], parameters[3]),
                            UntrimmedRectangle = new Microsoft.Xna.Framework.Rectangle(
                                parameters[0] - parameters[4],
                                parameters[1] - parameters[5],
                                parameters[6],
                                parameters[7]),
                        };

                        // A name that appears twice makes Dictionary.Add throw, which aborts
                        // parsing.
                        frames.Add(name, frame);
                    }
                }
            }
        }
    }
}
