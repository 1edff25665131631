/*
 * Renders at full rate for a frame after each edit of the attached InputField; the locator is
 * looked up on each change, so it must exist by the first edit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Optimization.Render {
    [RequireComponent(typeof(InputField))]
    public class RenderFrameRateInputFieldBehaviour : MonoBehaviour {

        private void Awake() {
            GetComponent<InputField>().onValueChanged.AddListener(p_value => {
                RenderFrameRateServiceLocator.instance.renderFrameRateController.ActivateForFrames();
            });
        }
    }
}
