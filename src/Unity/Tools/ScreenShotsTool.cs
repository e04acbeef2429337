using System.IO;
using UnityEngine;

namespace Unity.Tools
{
    public static class ScreenShotsTool
    {
        /// <summary>
        /// Writes the screen at its full size to "path.extension" as PNG, creating the folder.
        /// </summary>
        public static void ShotRealSize(string pathWithoutExtension, string extension)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pathWithoutExtension)));
            var tex = new Texture2D(Screen.width, Screen.height);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
            File.WriteAllBytes(pathWithoutExtension + "." + extension, tex.EncodeToPNG());
            Log.Debug("screenshot: {0}.{1}", pathWithoutExtension, extension);
        }
    }
}
