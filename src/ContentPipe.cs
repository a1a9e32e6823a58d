/*
 * Loads an image file into a new OpenGL 2D texture and wraps it in a Texture2D. Before decoding
 * the image it looks for a sibling info file; if that file's first line parses as an integer, the
 * count is passed to the Texture2D constructor that also takes 50.0f. The bitmap, or a
 * sub-rectangle of it, is locked as 32-bit ARGB and uploaded. Nearest or linear filtering is then
 * set on the texture, which is still bound to the 2D target when the method returns.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PrettyCurves
{
    ///Texture loading
    class ContentPipe
    {
        /// <summary>
        /// Throws ArgumentException for an empty name or a file that does not exist; the relative
        /// path is resolved against the working directory.
        /// </summary>
        public static Texture2D LoadTexture(string filename, bool pixelated = true, Rectangle? sourceRec = null)
        {
            if (filename == "")
                throw new ArgumentException(filename);
            if (!File.Exists(filename))
                throw new ArgumentException(filename);
            bool hasInfo = false;
            int frames = 1;
            string fileNoExt = Path.GetFileNameWithoutExtension(filename);
            string directory = Path.GetDirectoryName(filename);

            // For "img/ship.png" this gives Path.Combine("img", "shipInfo.ani"), that is
            // "img/shipInfo.ani".
            string aniPath = Path.Combine(directory, fileNoExt + "Info.ani");

            if (File.Exists(aniPath))
            {
                using (var sr = new StreamReader(aniPath))
                {
                    // ReadLine returns null on an empty file, and TryParse then fails and writes 0
                    // to frames, so the value is set back to 1.
                    if (!int.TryParse(sr.ReadLine(), out frames))
                    {
                        frames = 1;
                        hasInfo = false;
                    }
                    else
                    {
                        hasInfo = true;
                    }
                }
            }

            int texId = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, texId);
            using (var bmp = new Bitmap(filename))
            {
                BitmapData data;
                // The width and height later uploaded come from the locked area, so a sourceRec
                // crops the texture to that rectangle.
                if (sourceRec.HasValue)
                {
                    // Lock the image in memory so we can work on its
                    // Pixel data.
                    data = bmp.LockBits(sourceRec.Value, ImageLockMode.ReadOnly,
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                }
                else
                {
                    // Lock the image in memory so we can work on its
                    // Pixel data.
                    data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly,
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                }
                // Format32bppArgb keeps each pixel's bytes in memory as blue, green, red, alpha,
                // which is why the upload reads Bgra; at 4 bytes per pixel the rows have no
                // padding.
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba,
                    data.Width, data.Height, 0,
                    OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
                    PixelType.UnsignedByte,
                    data.Scan0);
                //Uiteindelijk, de texture zelf.
                Texture2D texture;
                if (!hasInfo)
                {
                    texture = new Texture2D(filename, texId, data.Width, data.Height);
                }
                else
                {
                    texture = new Texture2D(filename,
                        texId, data.Width, data.Height,
                        frames, 50.0f);
                }
                // Scan0 is only valid while the bits are locked, so unlocking has to wait until
                // after TexImage2D.
                bmp.UnlockBits(data);

                // No mipmaps are built, so the min filter must be a non-mipmap mode or the texture
                // would be incomplete; these calls act on texId because it is still bound.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter,
                    pixelated ? (int)TextureMinFilter.Nearest : (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter,
                    pixelated ? (int)TextureMagFilter.Nearest : (int)TextureMagFilter.Linear);
                return texture;
            }
        }
    }

}
