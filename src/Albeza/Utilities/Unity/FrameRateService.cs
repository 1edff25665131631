/*
 * Exposes Unity's global target frame rate and vSync count through an interface; every read and
 * write goes straight to Application and QualitySettings.
 */
using UnityEngine;

namespace Albeza.Utilities.Unity
{
    public class FrameRateService : IFrameRateService
    {
        public int targetFrameRate
        {
            get => Application.targetFrameRate;
            set => Application.targetFrameRate = value;
        }

        public int vSyncCount
        {
            get => QualitySettings.vSyncCount;
            set => QualitySettings.vSyncCount = value;
        }
    }
}
