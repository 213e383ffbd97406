// Stand-in for the Paloma TGA reader: decodes a Targa file through StbImageSharp.
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace Paloma
{
    public class TargaImage
    {
        public static Texture2D LoadTargaImage(string fileName)
        {
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(fileName), ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height);
            texture.LoadRawTextureData(image.Data);
            return texture;
        }
    }
}
