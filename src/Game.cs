/*
 * A window grows curved paths one short segment per update tick and draws them over a background
 * image. Each path starts with a random speed and a radius of 100, tightens and then widens. Each
 * step appends a Line for collision tests and a point to the newest Spline for drawing. When a
 * step crosses an earlier segment it is clipped at the crossing, and a new path starts from the
 * midpoint of a random earlier segment, heading perpendicular to it. Both lists are cleared once
 * they pass 6000 segments, and any key closes the window.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PrettyCurves
{
    class Game : GameWindow
    {
        /// <summary>
        /// Every segment since the last reset; searched on each step for collisions and sampled for
        /// new starting points.
        /// </summary>
        private List<Line> lines;
        private List<Spline> splines;
        private Vector2 currentPos;
        /// <summary>
        /// Heading in radians, kept in [0, 2π] by AddToSpline.
        /// </summary>
        private float currentDir;
        /// <summary>
        /// Turning radius in pixels, never below 3 after a step.
        /// </summary>
        private float currentRadius;
        private float currentSpeed;
        /// <summary>
        /// Added to the radius each step while itself rising by 0.003: from -1 the radius drops by
        /// about 166 before the change turns positive, so starting at 100 it reaches the floor of 3
        /// and then spirals outward.
        /// </summary>
        private float currentRadiusChange;
        /// <summary>
        /// True makes the heading increase each step, false makes it decrease.
        /// </summary>
        private bool currentRight;

        private Random rand;

        private Texture2D background;
        private Vector2 lastMousePos;
        private int stepsMouseMove;

        /// <summary>
        /// The window is 100 pixels smaller than the primary screen in each direction.
        /// </summary>
        public Game() : base(
                Screen.PrimaryScreen.Bounds.Width - 100,
                Screen.PrimaryScreen.Bounds.Height - 100,
                new GraphicsMode(32, 0, 0, 24),
                "Splines")
        {
            GL.Disable(EnableCap.CullFace);
            // Passing false gives linear filtering so the stretched background is smoothed.
            background = ContentPipe.LoadTexture("back1.jpg", false);
            lastMousePos = new Vector2(Mouse.X, Mouse.Y);
            stepsMouseMove = 0;
            this.CursorVisible = true;
            rand = new Random();
            lines = new List<Line>();
            splines = new List<Spline>();
            // The first path starts at (400, 300) with a random heading in [0, 2π).
            CreateNewSpline(new Vector2(400, 300), (float) (rand.NextDouble() * (float) Math.PI * 2), true);
        }

        protected override void OnKeyPress(OpenTK.KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            this.Exit();
        }

        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            base.OnUpdateFrame(e);

            // Resetting bounds the collision scan, which tests the new segment against every
            // earlier one on each tick.
            if (lines.Count > 6000)
            {
                lines = new List<Line>();
                splines = new List<Spline>();
                CreateNewSpline(new Vector2(400, 300), (float) (rand.NextDouble() * (float) Math.PI * 2), true);
            }
            AddToSpline();
            lastMousePos = new Vector2(Mouse.X, Mouse.Y);
        }

        /// <summary>
        /// Example: speed 2 and heading 0 give move (2, 0), a segment from currentPos to currentPos
        /// + (2, 0).
        /// </summary>
        private void AddToSpline()
        {
            Vector2 move = new Vector2((float) Math.Cos(currentDir) * currentSpeed, (float) Math.Sin(currentDir) * currentSpeed);
            Line newLine = new Line(currentPos, currentPos + move);
            Vector2 intersection;
            bool foundCollision = false;
            //Eerst kijken of we botsen
            for (int i = 0; i < lines.Count - 1; i++)
            {
                if (Line.Intersects(lines[i], newLine, out intersection))
                {
                    // Clips the segment so the path stops at the crossing point.
                    newLine.p2 = intersection;
                    //Als we botsen
                    foundCollision = true;
                    break;
                }
            }
            // The clipped segment is still stored, so later paths can hit it and start from it.
            lines.Add(newLine);
            splines[splines.Count - 1].AddPoint(newLine.p2);

            if (foundCollision)
            {
                Vector2 nextCenter;
                Vector2 nextDir;
                bool nextTurn;
                // After this the old path gets no more points; all current state is replaced.
                FindSplinePos(out nextCenter, out nextDir, out nextTurn);
                CreateNewSpline(nextCenter, (float) Math.Atan2(nextDir.Y, nextDir.X), nextTurn);
            }
            else
            {
                currentPos += move;
                currentRadiusChange += 0.003f;
                currentRadius += currentRadiusChange;
                if (currentRadius < 3)
                    currentRadius = 3;
                // This reduces to speed / radius radians: speed 3 at radius 100 turns 0.03 radians
                // per step.
                float angleSpeed = (float) (currentSpeed / (2 * Math.PI * currentRadius)) * (float) Math.PI * 2;
                currentDir += currentRight ? angleSpeed : -angleSpeed;
                // One correction is enough because a step turns at most 5 / 3 radians (speed under
                // 5, radius at least 3).
                if (currentDir > (float) Math.PI * 2)
                {
                    currentDir -= (float) Math.PI * 2;
                }
                if (currentDir < 0)
                {
                    currentDir += (float) Math.PI * 2;
                }
            }
        }

        /// <summary>
        /// Picks a random stored segment until its midpoint lies inside the window. The (-1, -1)
        /// start forces at least one pick, and lines is never empty here because AddToSpline has
        /// just added a segment.
        /// </summary>
        private void FindSplinePos(out Vector2 start, out Vector2 direction, out bool turnRight)
        {
            start = new Vector2(-1, -1);
            direction = Vector2.Zero;
            turnRight = true;
            while(start.X < 0 || start.X > Width || start.Y < 0 ||start.Y > Height)
            {
                int index = rand.Next(0, lines.Count);
                start = (lines[index].p1 + lines[index].p2) / 2;
                if(rand.Next(0, 2) > 0)
                {
                    // The direction is not normalized; only its angle is used, through Atan2 in
                    // AddToSpline.
                    direction = (lines[index].p2 - lines[index].p1).PerpendicularLeft;
                    turnRight = true;
                } else
                {
                    direction = (lines[index].p2 - lines[index].p1).PerpendicularRight;
                    turnRight = false;
                }
            }
        }

        /// <summary>
        /// Resets the motion state for a new path and appends a Spline, which becomes the last
        /// entry that AddToSpline extends.
        /// </summary>
        private void CreateNewSpline(Vector2 startPos, float direction, bool turnRight)
        {
            currentDir = direction;
            currentRadius = 100;
            currentPos = startPos;
            // Speed is in [1, 5) pixels per step.
            currentSpeed = (float)rand.NextDouble() * 4 + 1;
            currentRadiusChange = -1;
            currentRight = turnRight;

            splines.Add(new Spline(currentPos));
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            base.OnRenderFrame(e);
            GL.Viewport(new Rectangle(0, 0, Width, Height));
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.MatrixMode(MatrixMode.Projection);
            // Maps pixel coordinates to clip space with y flipped: for Width 800, x = 0 becomes (0
            // - 400) * 2 / 800 = -1, and y = 0 becomes +1, the top edge.
            Matrix4 ortho = Matrix4.CreateTranslation(-Width / 2.0f, -Height / 2.0f, 0) * Matrix4.CreateScale(2.0f / Width, -2.0f / Height, 1.0f);
            GL.LoadMatrix(ref ortho);

            #region background
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, background.Id);
            GL.Begin(PrimitiveType.Quads);
            // The gray color multiplies the texture under the default modulate mode, darkening the
            // background.
            GL.Color4(Color.Gray);

            // Texture row 0 is the bitmap's top row, and with y pointing down this draws the image
            // upright.
            GL.TexCoord2(0, 0);
            GL.Vertex2(0, 0);
            GL.TexCoord2(1, 0);
            GL.Vertex2(Width, 0);
            GL.TexCoord2(1, 1);
            GL.Vertex2(Width, Height);
            GL.TexCoord2(0, 1);
            GL.Vertex2(0, Height);

            GL.End();
            GL.Disable(EnableCap.Texture2D);
            #endregion

            // All wide blue strokes are drawn before any thin cyan ones, so no path's border
            // covers another path's cyan core.
            for (int j = 0; j < splines.Count; j++)
            {
                splines[j].Draw(Color.Blue, 3);
            }
            for (int j = 0; j < splines.Count; j++)
            {
                splines[j].Draw(Color.Cyan, 1);
            }

            GL.Flush();
            this.SwapBuffers();
        }

        /// <summary>
        /// Fills the disc as numSteps triangles from the center to consecutive rim points. If
        /// asked, it then draws the rim as a line loop, in white when no outline color is given.
        /// </summary>
        private void DrawCircle(Vector2 center, float radius, Color color, int numSteps, bool outline = false, float outlineWidth = 2, Color? outlineColor = null)
        {
            GL.Begin(PrimitiveType.Triangles);
            GL.Color4(color);
            for (int i = 0; i < numSteps; i++)
            {
                float curAngle = (float)i / numSteps * (float)Math.PI * 2;
                float nextAngle = ((float)i + 1) / numSteps * (float)Math.PI * 2;
                GL.Vertex2(center);
                GL.Vertex2((float)Math.Cos(curAngle) * radius + center.X, (float)Math.Sin(curAngle) * radius + center.Y);
                GL.Vertex2((float)Math.Cos(nextAngle) * radius + center.X, (float)Math.Sin(nextAngle) * radius + center.Y);
            }
            GL.End();
            if (outline)
            {
                GL.LineWidth(outlineWidth);
                GL.Begin(PrimitiveType.LineLoop);
                GL.Color4(outlineColor.HasValue ? outlineColor.Value : Color.White);
                for (int i = 0; i < numSteps; i++)
                {
                    float curAngle = (float)i / numSteps * (float)Math.PI * 2;
                    GL.Vertex2((float)Math.Cos(curAngle) * radius + center.X, (float)Math.Sin(curAngle) * radius + center.Y);
                }
                GL.End();
            }
        }
    }
}
