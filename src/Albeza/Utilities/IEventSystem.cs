using UnityEngine.EventSystems;

namespace Albeza.Utilities
{
    /// <summary>
    /// hasSelection reports whether the EventSystem currently has a selected object.
    /// </summary>
    public interface IEventSystem
    {
        bool hasSelection { get; }

        /// <summary>
        /// Des-seta todas as referências existentes de object selecionado pelo EventSystem
        /// </summary>
        void DeselectAll();
    }
}
