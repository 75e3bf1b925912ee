// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, rectangles and drawables.
namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public static Color Transparent => new Color(0);
    }

    /// <summary>
    /// A rectangle with integer edges.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something that can be drawn, such as an image resource.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>
        /// The id of the resource this drawable was loaded from.
        /// </summary>
        internal int ResourceId { get; }
    }
}
