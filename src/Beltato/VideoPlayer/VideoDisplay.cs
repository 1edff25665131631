/*
 * AVPro video surface that also reports pointer clicks through onTap; SubscribeTap assigns rather
 * than adds, so only the latest handler runs.
 */
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine.EventSystems;

namespace Beltato.VideoPlayer {
    public class VideoDisplay : DisplayUGUI, IPointerClickHandler {

        public Action onTap;

        public void OnPointerClick(PointerEventData eventData) {
            onTap?.Invoke();
        }

        public void SubscribeTap(Action p_onTap) {
            onTap = p_onTap;
        }

        public void ClearTap() {
            onTap = null;
        }
    }
}
