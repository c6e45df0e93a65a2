#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.IO;

public class BuildMetadataHelper
{
    static string _iapScreenshotDir = "IAPScreenshots";

    public static string GetIAPScreenshotPath(string id)
    {
        string path = _iapScreenshotDir + "/" + id + ".png";
        return path;
    }

    public static string TakeIAPScreenshot(string id)
    {
        if (Directory.Exists(_iapScreenshotDir) == false)
        {
            Directory.CreateDirectory(_iapScreenshotDir);
        }

        string path = GetIAPScreenshotPath(id);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        Application.CaptureScreenshot(path);

        IAPScreenshotResizer resizer = new GameObject("IAPScreenshotResizer").AddComponent<IAPScreenshotResizer>();
        resizer.StartCoroutine(resizer.ResizeWhenWritten(path));
        return path;
    }

    private class IAPScreenshotResizer : MonoBehaviour
    {
        public System.Collections.IEnumerator ResizeWhenWritten(string path)
        {
            while (File.Exists(path) == false)
            {
                yield return null;
            }
            yield return null;
            ScreenshotHelper.ResizeImageFile(path, 1136, 640);
            Destroy(gameObject);
        }
    }
}
