// Stands in for the Windows Phone platform's XNA: the files shipped with the app and its sound.
using System;
using System.IO;
using System.Media;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        /// <summary>
        /// Opens the named file shipped beside the program.
        /// </summary>
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }
    }

    public static class FrameworkDispatcher
    {
        public static void Update()
        {
            // Nothing to pump here
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        byte[] wave;

        public static SoundEffect FromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new SoundEffect { wave = copy.ToArray() };
        }

        public void Play()
        {
            new SoundPlayer(new MemoryStream(wave)).Play();
        }
    }
}
