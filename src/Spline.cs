/*
 * Keeps a path as a list of points and draws it as a ribbon. Each point is pushed out by width
 * along the normal of the segment that ends there, both ways, and the pairs form a triangle strip,
 * so the ribbon is 2 × width wide. Points are only added, never removed.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrettyCurves
{
    class Spline
    {
        private List<Vector2> points;

        public Spline(Vector2 startpos)
        {
            points = new List<Vector2>();
            points.Add(startpos);
        }

        public void AddPoint(Vector2 pos)
        {
            points.Add(pos);
        }

        public void Draw(Color color, float width)
        {
            // One point forms no segment, and points[1] below would be out of range.
            if (points.Count > 1)
            {
                GL.Begin(PrimitiveType.TriangleStrip);
                GL.Color4(color);
                // Starts at zero, so if the first segment has no length both of its vertices sit
                // on the point itself.
                Vector2 last = Vector2.Zero;
                for (int i = 0; i < points.Count; i++)
                {
                    Vector2 p;
                    if (i == 0)
                    {
                        // The first point has no segment ending at it, so it borrows the normal of
                        // the segment that leaves it.
                        p = (points[1] - points[0]).PerpendicularRight;
                    }
                    else
                    {
                        p = (points[i] - points[i - 1]).PerpendicularRight;
                    }
                    // A zero-length segment, such as a repeated point, keeps the previous normal.
                    p = p == Vector2.Zero ? last : p.Normalized() * width;
                    last = p;
                    GL.Vertex2(points[i] + p);
                    GL.Vertex2(points[i] - p);
                }
                GL.End();
            }
        }
    }
}
