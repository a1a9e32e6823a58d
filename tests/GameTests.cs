/*
 * Drives Game through its real run loop and through reflection on its private fields and handlers.
 * The tests check the first drawing, a curve hitting a segment and branching, the wipe after too
 * many segments, and key handling. Get, Set and Call look up private members by name, so renaming
 * a field such as lines or currentPos breaks these tests at run time, not at compile time. Update
 * calls OnUpdateFrame directly, stepping the simulation once without running the window.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Each test owns a window and its GL context, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrettyCurves.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Only private instance members are found; for any other name GetField returns null, and
        /// the following GetValue or SetValue call throws.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The working folder stays changed after the call.
        /// </summary>
        static Game NewGame()
        {
            // Game loads back1.jpg from the working folder, as when started from the output folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Game).Assembly.Location);
            return new Game();
        }

        static T Get<T>(Game game, string field)
        {
            return (T)typeof(Game).GetField(field, Private).GetValue(game);
        }

        static void Set(Game game, string field, object value)
        {
            typeof(Game).GetField(field, Private).SetValue(game, value);
        }

        static void Call(Game game, string method, object args)
        {
            // The target must be a private method taking exactly one argument; exceptions it
            // throws arrive wrapped in TargetInvocationException.
            typeof(Game).GetMethod(method, Private).Invoke(game, new[] { args });
        }

        static void Update(Game game)
        {
            Call(game, "OnUpdateFrame", new FrameEventArgs(1 / 60.0));
        }

        [Fact]
        public void StartDrawsGrayBackgroundWithBlueAndCyanCurves()
        {
            using (Game game = NewGame())
            {
                Assert.Equal("Splines", game.Title);
                Bitmap screen = null;
                int updates = 0;
                // Waiting 30 updates, about half a second at 60 per second, lets frames be drawn
                // before the window's client area is copied and the loop exits.
                game.UpdateFrame += (s, e) =>
                {
                    if (++updates < 30)
                        return;
                    // What the window shows on the screen.
                    screen = new Bitmap(game.Width, game.Height);
                    using (Graphics copy = Graphics.FromImage(screen))
                        copy.CopyFromScreen(game.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                    game.Exit();
                };
                game.Run(60.0);

                // Masking with 0xffffff drops alpha so colours compare as plain RGB, with pure
                // blue as 0x0000ff.
                var colors = new HashSet<int>();
                for (int x = 0; x < screen.Width; x++)
                    for (int y = 0; y < screen.Height; y++)
                        colors.Add(screen.GetPixel(x, y).ToArgb() & 0xffffff);
                // The placeholder's light gray, tinted gray, fills the corner far from the young curve.
                Color corner = screen.GetPixel(screen.Width - 1, screen.Height - 1);
                // Equal channels strictly between 64 and 160 mean a mid gray.
                Assert.True(corner.R == corner.G && corner.G == corner.B && corner.R > 64 && corner.R < 160, "background " + corner);
                Assert.True(colors.Contains(0x0000ff), "no blue strip");
                Assert.True(colors.Contains(0x00ffff), "no cyan core");
            }
        }

        [Fact]
        public void ARepeatedPointKeepsTheStripWhole()
        {
            // A bare window without Game supplies a GL context for drawing a spline straight into
            // the default framebuffer.
            using (var window = new GameWindow(100, 100))
            {
                // Default matrices: the strip crosses the middle in clip space.
                var spline = new Spline(new Vector2(-0.8f, 0));
                // Adding the origin twice makes a zero-length segment, where the strip must not
                // break.
                spline.AddPoint(Vector2.Zero);
                spline.AddPoint(Vector2.Zero);
                spline.AddPoint(new Vector2(0.8f, 0));
                GL.Clear(ClearBufferMask.ColorBufferBit);
                spline.Draw(Color.Blue, 0.1f);
                var pixel = new byte[4];
                // Pixel (75, 50) of the 100 by 100 window is clip point (0.5, 0), between the
                // repeated point and the end; byte 2 is blue.
                GL.ReadPixels(75, 50, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
                Assert.Equal(255, pixel[2]);
            }
        }

        [Fact]
        public void HittingASegmentClipsItAndBranchesANewCurve()
        {
            using (Game game = NewGame())
            {
                // The wall is vertical at x = 500; the curve starts 5 to its left heading along +x
                // (direction 0) at speed 10, so one step is expected to cross it.
                var wall = new Line(new Vector2(500, 100), new Vector2(500, 500));
                // The last segment is the one the curve grows from, which the hit test skips.
                var previous = new Line(new Vector2(-20, -20), new Vector2(-10, -20));
                Set(game, "lines", new List<Line> { wall, previous });
                Set(game, "currentPos", new Vector2(495, 300));
                Set(game, "currentDir", 0f);
                Set(game, "currentSpeed", 10f);

                Update(game);

                var lines = Get<List<Line>>(game, "lines");
                Assert.Equal(3, lines.Count);
                // The newly added segment is clipped to end at the hit point on the wall.
                Assert.Equal(new Vector2(500, 300), lines[2].p2);
                Assert.Equal(2, Get<List<Spline>>(game, "splines").Count);

                // The new curve starts at the midpoint of a segment inside the window,
                // perpendicular to it, with a new speed.
                Vector2 start = Get<Vector2>(game, "currentPos");
                // Single needs exactly one segment whose midpoint equals the new start under exact
                // float equality.
                Line from = lines.Single(l => (l.p1 + l.p2) / 2 == start);
                Vector2 along = from.p2 - from.p1;
                float dir = Get<float>(game, "currentDir");
                // A dot product of the unit segment direction and unit heading near zero means
                // perpendicular; the absolute value accepts either side.
                Assert.True(Math.Abs(Vector2.Dot(along.Normalized(), new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir)))) < 1e-4);
                float speed = Get<float>(game, "currentSpeed");
                // The new speed must lie from 1 inclusive up to 5 exclusive.
                Assert.True(speed >= 1 && speed < 5, "speed " + speed);
            }
        }

        [Fact]
        public void MoreThan6000SegmentsWipeTheDrawing()
        {
            using (Game game = NewGame())
            {
                // 6000 copies of one off-screen segment, so the step from (100, 100) hits none of
                // them.
                var far = new Line(new Vector2(-20, -20), new Vector2(-10, -20));
                Set(game, "lines", Enumerable.Repeat(far, 6000).ToList());
                Set(game, "currentPos", new Vector2(100, 100));

                Update(game);
                // The first update only appends, reaching 6001; the wipe is expected on the update
                // after the count passes 6000.
                Assert.Equal(6001, Get<List<Line>>(game, "lines").Count);

                Update(game);
                var lines = Get<List<Line>>(game, "lines");
                Assert.Single(lines);
                // After the wipe, one segment starting at (400, 300) and one spline remain.
                Assert.Equal(new Vector2(400, 300), lines[0].p1);
                Assert.Single(Get<List<Spline>>(game, "splines"));
            }
        }

        [Fact]
        public void AKeyPressEndsTheRunLoop()
        {
            using (Game game = NewGame())
            {
                int updates = 0;
                // The key press is sent on the fifth update; the exit after 120 updates only keeps
                // the test from hanging if the press does nothing.
                game.UpdateFrame += (s, e) =>
                {
                    updates++;
                    if (updates == 5)
                        Call(game, "OnKeyPress", new KeyPressEventArgs('q'));
                    else if (updates > 120)
                        game.Exit();
                };
                game.Run(60.0);
                // Fewer than 10 updates shows that the key press, not the fallback, ended the
                // loop.
                Assert.True(updates < 10, "updates " + updates);
            }
        }
    }
}
