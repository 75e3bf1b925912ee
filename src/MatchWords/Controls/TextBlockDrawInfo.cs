/*
 * Word-wraps a string to a given width and draws the resulting lines. Measure must run before
 * Draw. It splits the text into one TextDrawInfo per line with CreateLineDrawInfos, and it stores
 * the total height and the line spacing that Draw uses to place the block and to step from line to
 * line. A new width needs another Measure call, which rebuilds the line list.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchWords.ViewModel;
using System.Collections.Generic;
using System;

namespace MatchWords.Controls
{
    public sealed class TextBlockDrawInfo
    {
        private FontAsset _font;
        private string _text;
        /// <summary>
        /// The lines from the last Measure. The list is reused and cleared on each call.
        /// </summary>
        private List<TextDrawInfo> _lineDrawInfos;
        private Size _size;
        private float _lineSpacing;

        public TextBlockDrawInfo(FontAsset font, string text)
        {
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            _lineDrawInfos = new List<TextDrawInfo>(8);
            _font = font;
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }

        public Size Size
        {
            get { return _size; }
        }

        // Create a list of draw text draw item list, breaking a paragraph into individual lines
        private void CreateLineDrawInfos(string text, FontAsset font, int lineWidth)
        {
            _lineDrawInfos.Clear();

            if (font != null)
            {
                var sb = PooledStringBuilder.Acquire();
                var wordSb = PooledStringBuilder.Acquire();
                Vector2 size = Vector2.Zero;
                Vector2 spaceSize = font.MeasureString(" ");

                // Runs one step past the end with an added space, so the last word is flushed
                // through the same path as every other word.
                for (int i = 0; i <= text.Length; i++)
                {
                    char c = i < text.Length ? text[i] : ' ';

                    // Spaces and newlines end a word. Runs of spaces collapse because an empty
                    // word is skipped, and '\r' is dropped entirely.
                    if (c == ' ' || c == '\n')
                    {
                        // Try to add the word to the current line
                        if (wordSb.Length > 0)
                        {
                            var wordSize = font.MeasureString(wordSb);
                            // No space is counted before the first word on a line.
                            var spaceWidth = sb.Length == 0 ? 0 : spaceSize.X;

                            // Example with lineWidth 100 and a 5-wide space: a line "cat" at 30
                            // plus "dog" at 30 gives 30+5+30 = 65, which fits. A following 40-wide
                            // word would need 65+5+40 = 110, so the line is emitted and that word
                            // starts the next line.
                            if (size.X + spaceWidth + wordSize.X <= lineWidth)
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(' ');
                                }

                                sb.Append(wordSb);

                                size = new Vector2(size.X + spaceWidth + wordSize.X, Math.Max(size.Y, wordSize.Y));
                            }
                            else
                            {
                                _lineDrawInfos.Add(new TextDrawInfo(font) { Text = sb.ToString() });
                                sb.Length = 0;
                                sb.Append(wordSb);
                                size = wordSize;
                            }

                            wordSb.Length = 0;
                        }

                        // If it is a new line add a new draw item
                        if (c == '\n')
                        {
                            // A blank line becomes a single space rather than empty text, so it
                            // still produces a line entry with text to measure.
                            if (sb.Length == 0)
                            {
                                sb.Append(' ');
                            }

                            _lineDrawInfos.Add(new TextDrawInfo(font) { Text = sb.ToString() });
                            sb.Length = 0;
                            size = Vector2.Zero;
                        }
                    }
                    else if (c != '\r')
                    {
                        wordSb.Append(c);
                    }
                }

                // Flushes the last line. A text ending in '\n' has already emitted its line, so no
                // extra empty entry is added.
                if (sb.Length > 0)
                {
                    _lineDrawInfos.Add(new TextDrawInfo(font) { Text = sb.ToString() });
                }

                // Returned to the pool after the line strings have been copied out with ToString.
                sb.Release();
                wordSb.Release();
            }
        }

        // Calculates the size the text will take up in the given width
        public void Measure(int width, float lineSpacing)
        {
            _lineSpacing = lineSpacing;

            // Empty text gives no lines and zero height at the requested width.
            if (string.IsNullOrEmpty(_text))
            {
                _lineDrawInfos.Clear();
                _size = new Size(width, 0);
                return;
            }

            CreateLineDrawInfos(_text, _font, width);

            float height = 0;
            foreach (var drawInfo in _lineDrawInfos)
            {
                // Each line adds its height times lineSpacing; for example, three 20-pixel lines
                // at 1.2 give 72.
                height += drawInfo.Measure.Y * lineSpacing;
            }

            _size = new Size(width, (int) System.MathF.Ceiling(height));
        }

        public void Draw(DrawContext context, Rectangle bounds, Color color, Origin textOrigin)
        {
            // Each line uses textOrigin.X as its horizontal origin and its top edge as its
            // vertical origin, so the lines stack downward from position.
            var lineOrigin = new Origin(textOrigin.X, 0);
            // textOrigin.X places each line across the bounds, and textOrigin.Y places the block
            // vertically in spare space: 0 top, 0.5 middle, 1 bottom.
            var position = new Vector2(bounds.Left + (int) (textOrigin.X * bounds.Width), bounds.Top + (int) (textOrigin.Y * (bounds.Height - _size.Height)));

            foreach (var drawInfo in _lineDrawInfos)
            {
                context.DrawText(drawInfo, position, color, lineOrigin, Vector2.One);
                // Steps down by the same scaled line height that Measure added up.
                position.Y += (int) (_lineSpacing * drawInfo.Measure.Y);
            }
        }
    }
}
