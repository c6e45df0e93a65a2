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
        Application.CaptureScreenshot(path);

        ScreenshotHelper.ResizeImageFile(path, 1136, 640);
        return path;
    }
}
