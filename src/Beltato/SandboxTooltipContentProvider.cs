using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Draws the sandbox tooltip's content: the playback bar graph of the portfolios a level
    /// shows. Its drawers are references that the scene sets.
    /// </summary>
    public class SandboxTooltipContentProvider : MonoBehaviour
    {
        public SandboxPlaybackBarGraphContentDrawer sandboxPlaybackBarGraphContentDrawer;
    }

    public class SandboxPlaybackBarGraphContentDrawer : MonoBehaviour
    {
        public DotContentDrawer dotContentDrawer;
    }

    /// <summary>
    /// The dots of the bar graph, one colour per portfolio in the order the level lists them.
    /// </summary>
    public class DotContentDrawer : MonoBehaviour
    {
        public Color[] colorArray;
    }
}
