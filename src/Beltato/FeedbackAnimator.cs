using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// The feedback shown while a portfolio changes level: the level display arrow whose colour
    /// the change-level animation sets. Its image is a reference that the scene sets.
    /// </summary>
    public class FeedbackAnimator : MonoBehaviour
    {
        public Image levelDisplayArrowColorImage;
    }
}
