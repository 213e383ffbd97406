// Stand-in for the Unity engine's runtime services: the console log, the application's paths
// and exit, and textures decoded and encoded through StbImageSharp / StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Application
    {
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        // The code given to Quit; the player returns it when the frame's scripts have run.
        public static int quitCode { get; private set; }

        public static void Quit(int exitCode)
        {
            quitCode = exitCode;
        }
    }

    public class Texture2D : Object
    {
        private byte[] mPixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            mPixels = new byte[width * height * 4];
        }

        // Decodes an image file's bytes and resizes the texture to it; false when they can't be read.
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            LoadRawTextureData(image.Data);
            return true;
        }

        // RGBA32 pixels, width * height * 4 bytes.
        public void LoadRawTextureData(byte[] data)
        {
            mPixels = data;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(mPixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }
}
