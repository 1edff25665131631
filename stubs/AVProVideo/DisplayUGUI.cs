// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo, the video player plug-in): the UI surface
// that shows a player's video. Nothing is drawn.
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
    }
}
