namespace Beltato
{
    /// <summary>
    /// The grid view of the portfolio viewer.
    /// </summary>
    public class GridViewer : View
    {
        public void SetInputsState(bool p_state)
        {
            EnableInputs(p_state);
        }
    }
}
