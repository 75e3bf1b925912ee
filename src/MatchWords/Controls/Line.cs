/*
 * Draws a line segment between two points with a color and a thickness. The segment's angle and
 * length are cached and recomputed only when an endpoint has changed since the last visible draw.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls;

public sealed class Line
{
    private Vector2 _a;
    private Vector2 _b;
    private float _thickness;

    /// <summary>
    /// Set by the A and B setters only when the value actually changes, and cleared by Draw after
    /// it recomputes.
    /// </summary>
    private bool _isDirty;

    private Angle _angle;
    private float _length;

    public Color Color;
    public bool Visible;

    public Line()
    {
        Visible = true;
    }

    public Vector2 A
    {
        get => _a;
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
        get => _b;
        set
        {
            if (_b != value)
            {
                _b = value;
                _isDirty = true;
            }
        }
    }

    public float Thickness
    {
        get => _thickness;
        set
        {
            if (_thickness != value)
            {
                _thickness = value;
            }
        }
    }

    public void Draw(DrawContext context)
    {
        if (Visible)
        {
            // While Visible is false the flag stays set, so the recompute happens on the next
            // visible draw.
            if (_isDirty)
            {
                var delta = _b - _a;
                // Atan2 of the delta gives the direction in radians. For example, A (0,0) and B
                // (3,4) give a length of 5 and about 0.927 rad.
                _angle = Angle.FromRadians(MathF.Atan2(delta.Y, delta.X));
                _length = delta.Length();
                _isDirty = false;
            }
            // Color and Thickness are read on every draw, so changing them needs no recompute.
            context.DrawLine(_a, _angle, _length, Color, Thickness);
        }
    }
}
