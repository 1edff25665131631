using UnityEngine;

/// <summary>
/// Computes a camera viewport rect that fits the wanted aspect ratio inside the screen.
/// </summary>
public static class AspectUtility
{
    private static float _wantedAspectRatio = 16.0f / 9.0f;
    
    // Method
    public static Rect GetCameraAspectRatioRect()
    {
        Rect rect;
        float windowaspect = (float)Screen.width / (float)Screen.height;

        // Compared to two decimals, so 1.7778 and 1.7700 count as equal and get the full rect.
        if ((int)(windowaspect * 100.0f) == (int)(_wantedAspectRatio * 100.0f))
        {
            Debug.LogWarning("Current aspect ratio and wanted aspect ratio are the same.");
            return new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        }
        
        // For the background to be clipped on either side of the camera output.
        // Don't forget to add a background to see the clipping.
        if (windowaspect > _wantedAspectRatio)
        {
            // Example: 2.0 screen with 16:9 wanted gives inset 1 - 1.7778/2 ≈ 0.111, so x ≈ 0.056
            // and width ≈ 0.889.
            float inset = 1.0f - (_wantedAspectRatio / windowaspect);
            rect = new Rect(inset / 2.0f, 0.0f, 1.0f - inset, 1.0f);
        }
        else // For letterbox on top and bottom.
        {
            // Example: 4:3 screen gives inset 1 - 1.333/1.778 = 0.25, so y = 0.125 and height =
            // 0.75.
            float inset = 1.0f - (windowaspect / _wantedAspectRatio);
            rect = new Rect(0.0f, inset / 2.0f, 1.0f, 1.0f - inset);
        }

        return rect;
    }

    /// <summary>
    /// Static and global: it affects every later call. Zero would make the division by the wanted
    /// ratio blow up.
    /// </summary>
    public static void SetWantedAspectRatio(float p_wantedAspectRatio)
    {
        _wantedAspectRatio = p_wantedAspectRatio;
    }

    public static float GetWantedAspectRatio()
    {
        return _wantedAspectRatio;
    }
}
