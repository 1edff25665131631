/*
 * Base for input controllers that declare their own key bindings: a subclass supplies the
 * InputAction list, and BindActions and RemoveActions push it into or pull it out of an
 * InputService.
 */
namespace Beltato.InputHandling {
    public abstract class AStandaloneInputController {
        public abstract InputAction[] GetInputBindings();

        public void BindActions(InputService p_inputHandler) {
            InputAction[] inputActions = GetInputBindings();
            for (int i = 0; i < inputActions.Length; i++) {
                p_inputHandler.BindAction(inputActions[i]);
            }
        }

        /// <summary>
        /// Removal is by name and calls GetInputBindings again, so it must return the same names it
        /// returned when the actions were bound.
        /// </summary>
        public void RemoveActions(InputService p_inputHandler) {
            InputAction[] inputActions = GetInputBindings();
            for (int i = 0; i < inputActions.Length; i++) {
                p_inputHandler.RemoveAction(inputActions[i].name);
            }
        }
    }
}
