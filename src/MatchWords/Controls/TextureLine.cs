/*
 * Draws a texture stretched and rotated so it spans from point A to point B. Setting A or B to a
 * new value marks the cached angle and horizontal scale dirty, and the next visible Draw works
 * them out again once. Setting an unchanged value keeps the cache.
 */
using System.Runtime.CompilerServices;
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchWords.Controls
{
    public sealed class TextureLine
    {
        private Vector2 _a;
        private Vector2 _b;
        private Angle _angle;
        private float _horizontalScale;
        private bool _isDirty;
        public TextureAsset Texture;
        public Color Color;
        public bool Visible;

        public TextureLine()
        {
            Visible = true;
        }

        public Vector2 A
        {
            get { return _a; }
            set
            {
                if (_a != value)
                {
                    _a = value;
                    _isDirty = true;
                }
            }
        }

        public Vector2 B
        {
            get { return _b; }
            set
            {
                if (_b != value)
                {
                    _b = value;
                    _isDirty = true;
                }
            }
        }

        public void Draw(DrawContext context)
        {
            if (Visible && Texture != null)
            {
                if (_isDirty)
                {
                    var direction = _b - _a;
                    _angle = Angle.FromRadians(System.MathF.Atan2(direction.Y, direction.X));
                    // The scale maps the texture width onto the segment length. Example: a
                    // 10-pixel-wide texture from (0,0) to (30,40) has length 50, so the scale is
                    // 5.
                    _horizontalScale = direction.Length() / Texture.Width;
                    _isDirty = false;
                }

                // Origin (0, 0.5) puts the texture's left edge, centered vertically, at A, and the
                // texture rotates about that point.
                context.DrawTexture(Texture, _a, Color, _angle, new Origin(0, 0.5f), new Vector2(_horizontalScale, 1));
            }
        }
    }
}
