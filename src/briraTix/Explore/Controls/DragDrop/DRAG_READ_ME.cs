using UnityEngine;


namespace briraTix.Explore.Controls.DragDrop
{
    /// <summary>
    /// Interface de um objeto arrastável
    /// </summary>
    public interface DraggableArt
    {
        //Retorna a criação (diferentes estado) do objeto arrastável
        Transform BuildDraggingArt(Draggable p_originalDraggable, HandlerDrag Drag);

        //Aciona o método quando o objeto é solto em outro objeto
        void DropDraggingArt();

        //Usado para voltar para o estado anterior ao ser solto em lugar indevido
        void ReturnToDraggingArt();

        /// <summary>
        /// Returns the dragging art to its initial state, unlike ReturnToDraggingArt, which
        /// restores the state from before the drop.
        /// </summary>
        void ResetDraggingArt();
    }

    //Delegate responsável pelo drag
    //Comumente utilizado para retorno dentro da própria classe (GameObject)
    //dessa maneira, dispara outra function
    public delegate void HandlerDrag(DragGesture p_dragEvent);
}
