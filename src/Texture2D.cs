namespace PrettyCurves
{
    /// <summary>
    /// A GL texture as ContentPipe.LoadTexture made it: its file, id and size, and for an animation
    /// strip the frame count and the time per frame.
    /// </summary>
    class Texture2D
    {
        public string Filename { get; private set; }
        public int Id { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Frames { get; private set; }
        public float FrameTime { get; private set; }

        public Texture2D(string filename, int id, int width, int height)
            : this(filename, id, width, height, 1, 0)
        {
        }

        public Texture2D(string filename, int id, int width, int height, int frames, float frameTime)
        {
            Filename = filename;
            Id = id;
            Width = width;
            Height = height;
            Frames = frames;
            FrameTime = frameTime;
        }
    }
}
