// Stand-in for the Unity engine: Application.CaptureScreenshot writes a blank (opaque black) PNG of the screen size.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            var shot = new Texture2D(Math.Max(1, Screen.width), Math.Max(1, Screen.height));
            var pixels = new Color32[shot.width * shot.height];
            Array.Fill(pixels, new Color32(0, 0, 0, 255));
            shot.SetPixels32(pixels);
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, shot.EncodeToPNG());
        }
    }
}
