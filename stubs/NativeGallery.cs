// Stand-in for the NativeGallery asset: an image saved to the gallery is written into the album's
// folder in the user's pictures folder.
using System;
using System.IO;

// The asset's helpers live in NativeGalleryNamespace, which the code imports; the class itself is
// global.
namespace NativeGalleryNamespace { public class NGCallbackHelper { } }

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1 }
    public delegate void MediaSaveCallback(bool success, string path);

    public static Permission SaveImageToGallery(byte[] mediaBytes, string album, string filename, MediaSaveCallback callback)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), album);
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, filename);
        File.WriteAllBytes(path, mediaBytes);
        callback?.Invoke(true, path);
        return Permission.Granted;
    }
}
