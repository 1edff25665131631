using System;

namespace Albeza.TimerService
{
    /// <summary>
    /// Contract for a single running timer: cancel, pause, resume and anticipate all act on the
    /// current timer, not on a chosen one.
    /// </summary>
    public interface ITimerService
    {
        /// <summary>
        /// Inicia um Timer
        /// </summary>
        void StartNewTimer(float p_seconds, Action p_callback);

        /// <summary>
        /// Inicia um Timer
        /// </summary>
        void StartNewTimer(int p_frames, Action p_callback);

        /// <summary>
        /// Inicia um Timer
        /// </summary>
        void StartNewTimer(float p_seconds, bool p_useScaleTime, Action p_callback);

        /// <summary>
        /// Cancela o Timer em execução atual
        /// </summary>
        void CancelTimer();

        /// <summary>
        /// Pausa o Timer em execução atual
        /// </summary>
        void PauseTimer();

        /// <summary>
        /// Continua a execução do Timer pausado atual
        /// </summary>
        void ResumeTimer();

        /// <summary>
        /// Anticipa a execução do Timer, invocando o callback imediatamente.
        /// Também cancela o Timer em progresso.
        /// </summary>
        void AnticipateTimer();
    }
}
