/*
 * Static helpers for per-device settings. GetDeviceGraphicsLevel returns 5 in the editor and 4
 * elsewhere. The quality level and both offset tables are based on that level. Levels 0 and 1 get
 * smaller offsets and any higher level gets 1, so both offsets return 1 here. screenType sorts the
 * screen by aspect ratio on first use and caches the result.
 */
using UnityEngine;
public enum ScreenType
{
    /// <summary>
    /// Zero marks that no estimate has been taken yet.
    /// </summary>
    notCached = 0,
    iphone = 1,
    iphoneWide = 2,
    ipad = 3
}
public static class Device
{
    private static ScreenType cachedScreenType = ScreenType.notCached;

    public static void SetGraphicsQualifyForDevice()
    {
        int level = Device.GetDeviceGraphicsLevel();
        // The second argument also applies settings that are costly to change, such as
        // anti-aliasing.
        QualitySettings.SetQualityLevel(level, true);
    }

    public static float GetDeviceKickOffset()
    {
        int graphicsLevel = Device.GetDeviceGraphicsLevel();

        float val = 0f;
        switch (graphicsLevel)
        {
            case 0: val = 0.01f; break;
            case 1: val = 0.3f; break;
            default: val = 1f; break;
        }
        return val;
    }

    public static float GetSteeringOffset()
    {
        int graphicsLevel = Device.GetDeviceGraphicsLevel();

        float val = 0f;
        switch (graphicsLevel)
        {
            case 0: val = 0.60f; break;
            case 1: val = 0.75f; break;
            default: val = 1f; break;
        }
        return val;
    }

    private static ScreenType estimatedScreenType
    {
        get
        {
            float width = Screen.width;
            float height = Screen.height;
            float aspectRatio = width / height;

            // For example, 1024x768 gives 1.33 and is classed as ipad, 1136x640 gives 1.78 and is
            // iphoneWide, and 960x640 gives 1.5 and is iphone.
            if (aspectRatio < 1.4f)
            {
                return ScreenType.ipad;
            }
            else if (aspectRatio > 1.6f)
            {
                return ScreenType.iphoneWide;
            }
            else
            {
                return ScreenType.iphone;
            }
        }
    }

    public static ScreenType screenType
    {
        get
        {
            ScreenType type = ScreenType.iphone;
            // After the first read, later resolution changes are not reflected.
            if (cachedScreenType != ScreenType.notCached)
            {
                type = cachedScreenType;
            }
            else
            {
                cachedScreenType = estimatedScreenType;
                type = cachedScreenType;
            }
            return type;
        }
    }

    public static int GetDeviceGraphicsLevel()
    {
        int level = 4; //ipodtwo
        if (Application.isEditor)
        {
            level = 5; //editor
        }

        return level;
    }
}
