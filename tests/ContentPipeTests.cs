/*
 * Checks ContentPipe.LoadTexture against small blank images written to a temporary folder. It
 * covers binding and size, nearest or linear filtering, cropping, the frame count read from an
 * Info.ani file, and bad names. Each test instance opens its own GameWindow so that GL calls have
 * a current context. Dispose closes the window and deletes the folder. The filter and size checks
 * query whatever texture is bound, so they depend on LoadTexture leaving its new texture bound.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace PrettyCurves.Tests
{
    public class ContentPipeTests : IDisposable
    {
        // LoadTexture needs a current GL context, which a window gives.
        readonly GameWindow window = new GameWindow();
        /// <summary>
        /// A GUID-named folder keeps each instance's files apart, so names such as strip.png never
        /// clash between tests.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ContentPipeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            window.Dispose();
            // The delete is recursive because tests leave images and .ani files in the folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a blank bitmap of the given size and returns its full path; only the size matters
        /// to the tests.
        /// </summary>
        string Image(string name, int width, int height)
        {
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(width, height))
                bmp.Save(path);
            return path;
        }

        /// <summary>
        /// Reads a parameter of the texture currently bound to Texture2D; the cast works because
        /// both enums carry the same GL values.
        /// </summary>
        static int Filter(TextureParameterName name)
        {
            int value;
            GL.GetTexParameter(TextureTarget.Texture2D, (GetTextureParameter)name, out value);
            return value;
        }

        [Fact]
        public void StillImageIsUploadedBoundAndFiltered()
        {
            string path = Image("still.png", 8, 4);
            Texture2D texture = ContentPipe.LoadTexture(path);
            Assert.Equal(texture.Id, GL.GetInteger(GetPName.TextureBinding2D));
            // Frames is 1 because no stillInfo.ani sits beside the image.
            Assert.Equal(new[] { 8, 4, 1 }, new[] { texture.Width, texture.Height, texture.Frames });
            Assert.Equal((int)TextureMinFilter.Nearest, Filter(TextureParameterName.TextureMinFilter));
            Assert.Equal((int)TextureMagFilter.Nearest, Filter(TextureParameterName.TextureMagFilter));

            // The same file loaded again with false gets a new id and linear filtering, and Filter
            // now reads this second texture.
            Texture2D smooth = ContentPipe.LoadTexture(path, false);
            Assert.NotEqual(texture.Id, smooth.Id);
            Assert.Equal((int)TextureMinFilter.Linear, Filter(TextureParameterName.TextureMinFilter));
            Assert.Equal((int)TextureMagFilter.Linear, Filter(TextureParameterName.TextureMagFilter));
        }

        [Fact]
        public void SourceRecUploadsOnlyTheCrop()
        {
            // The rectangle starts at (1, 1) and is 3 wide and 2 high, inside the 8 by 4 image.
            Texture2D texture = ContentPipe.LoadTexture(Image("crop.png", 8, 4), true, new Rectangle(1, 1, 3, 2));
            int width, height;
            GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureWidth, out width);
            GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureHeight, out height);
            // Both the Texture2D size and the size GL stores for mip level 0 must be the crop's 3
            // by 2, not the file's 8 by 4.
            Assert.Equal(new[] { 3, 2, 3, 2 }, new[] { texture.Width, texture.Height, width, height });
        }

        [Fact]
        public void InfoAniBesideTheImageGivesTheFrameCount()
        {
            string path = Image("strip.png", 8, 2);
            // The frame file is the image name without its extension plus Info.ani, so strip.png
            // pairs with stripInfo.ani.
            File.WriteAllText(Path.Combine(dir, "stripInfo.ani"), "4\n");
            Texture2D texture = ContentPipe.LoadTexture(path);
            Assert.Equal(4, texture.Frames);
            Assert.Equal(50.0f, texture.FrameTime);

            // The same image by bare name from the working folder.
            string cwd = Environment.CurrentDirectory;
            // With a bare name, the .ani file must still be found through the working folder;
            // finally restores the folder even if the assert fails.
            Environment.CurrentDirectory = dir;
            try
            {
                Assert.Equal(4, ContentPipe.LoadTexture("strip.png").Frames);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            // A count that isn't a number falls back to one frame instead of throwing.
            File.WriteAllText(Path.Combine(dir, "stripInfo.ani"), "four\n");
            Assert.Equal(1, ContentPipe.LoadTexture(path).Frames);
        }

        [Fact]
        public void EmptyOrMissingFileNameThrows()
        {
            Assert.Throws<ArgumentException>(() => ContentPipe.LoadTexture(""));
            Assert.Throws<ArgumentException>(() => ContentPipe.LoadTexture(Path.Combine(dir, "none.png")));
        }
    }
}
