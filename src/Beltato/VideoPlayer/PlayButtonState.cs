/*
 * Two play-button states; PLAY is 0 and the default.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Beltato.VideoPlayer
{
    public enum PlayButtonState
    {
        PLAY,
        PAUSE
    }
}
