using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Optimization.Render {
    [RequireComponent(typeof(ScrollRect))]
    public class RenderFrameRateScrollRectBehaviour : MonoBehaviour {

        private void Awake() {
            GetComponent<ScrollRect>().onValueChanged.AddListener(p_value => {
                RenderFrameRateServiceLocator.instance.renderFrameRateController.ActivateForFrames();
            });
        }
    }
}
