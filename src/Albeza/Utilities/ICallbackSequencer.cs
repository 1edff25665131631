using System;

namespace Albeza.Utilities
{
    /// <summary>
    /// Each added callback receives a continuation Action and must call it, otherwise the sequence
    /// stops at that step.
    /// </summary>
    public interface ICallbackSequencer
    {
        /// <summary>
        /// Adiciona callbacks e todos os proximos serão chamados agora requerirão um
        /// callback antes de prosseguir com a execução
        /// </summary>
        void AddCallback(Action<Action> p_callback);

        /// <summary>
        /// Inicia o Sequenciador executando os calbacks adicionados
        /// </summary>
        /// <param name="p_fromStart">Se for true, volta o sequenciador ao inicio da ordem de execeção caso tenha sido executado antes</param>
        /// <param name="p_executionEndCallback">Callback executado ao final de todos os callbacks adicionados neste sequenciador</param>
        void Execute(bool p_fromStart = true, Action p_executionEndCallback = null);
    }
}
