namespace Albeza.Utilities.Unity
{
    /// <summary>
    /// Frame rate settings; in Unity a nonzero vSyncCount makes targetFrameRate be ignored, so the
    /// two interact. Example: a 60 Hz display with vSyncCount 2 renders at 30 fps.
    /// </summary>
    public interface IFrameRateService
    {
        /// <summary>
        /// Exposes Unity <a href="https://docs.unity3d.com/ScriptReference/Application-targetFrameRate.html">targetFrameRate</a>,
        /// that defines the desired frame rate of the application in frames per second,
        /// if platform (hardware and operating system) supports this.
        /// </summary>
        int targetFrameRate { get; set; }

        /// <summary>
        /// Exposes Unity <a href="https://docs.unity3d.com/ScriptReference/QualitySettings-vSyncCount.html">QualitySettings.vSyncCount</a>,
        /// that defines how much vSync must be enabled with the equivalent number of frames to skip.
        /// For example, if set to 2, game will render at the target display refresh rate divided by 2.
        /// </summary>
        int vSyncCount { get; set; }
    }
}
