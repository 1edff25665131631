using UnityEngine;

using System;

using Albeza.Utilities;

namespace Albeza.TweenService
{
    /// <summary>
    /// Tween contract in which Cancel, Pause, Resume and Anticipate take no handle, so they act on
    /// the current tween only.
    /// </summary>
    public interface ITweenService
    {
        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados. O padrão de execução para o tween é o uso do Time.deltaTime.
        /// Caso o tween necessite de outro tipo de atualização, use os overloads desta função que informam um UpdateTimeMode.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <param name="p_tweenLoopType">Modo de loop</param>
        /// <param name="p_updateTimeType">Modo de atualização</param>
        /// <returns></returns>
        void StartNewTween(float p_startValue, float p_endValue, float p_duration, EaseType p_easeType, Action<float> p_callbackUpdate, Action p_callbackFinish = null, TweenLoopType p_tweenLoopType = TweenLoopType.NONE, UpdateTimeType p_updateTimeType = UpdateTimeType.UPDATE);

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados. O padrão de execução para o tween é o uso do Time.deltaTime.
        /// Caso o tween necessite de outro tipo de atualização, use os overloads desta função que informam um UpdateTimeMode.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null);

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados. O padrão de execução para o tween é o uso do Time.deltaTime.
        /// Caso o tween necessite de outro tipo de atualização, use os overloads desta função que informam um UpdateTimeMode.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_updateMode">Modo de atualização do tempo</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, UpdateTimeType p_updateMode, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null);

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados. O padrão de execução para o tween é o uso do Time.deltaTime.
        /// Caso o tween necessite de outro tipo de atualização, use os overloads desta função que informam um UpdateTimeMode.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(Vector3 p_startValue, Vector3 p_endValue, float p_duration, EaseType p_easeType, Action<Vector3> p_callbackUpdate, Action p_callbackFinish = null);

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(float p_startValue, float p_endValue, float p_duration, AnimationCurve p_animationCurve, Action<float> p_callbackUpdate, Action p_callbackFinish = null);

        /// <summary>
        /// Takes no tween handle, so the caller cannot choose which tween stops; it acts on the
        /// current one.
        /// </summary>
        void CancelTween();

        void PauseTween();

        void ResumeTween();

        /// <summary>
        /// Named like AnticipateTimer, which invokes the finish callback at once and cancels the
        /// run in progress.
        /// </summary>
        void AnticipateTween();

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(Color p_startValue, Color p_endValue, float p_duration, EaseType p_easeType, Action<Color> p_callbackUpdate, Action p_callbackFinish = null);

        /// <summary>
        /// Cria e inicia um tween entre os valores informados respeitando os modos informados.
        /// <param name="p_startValue">Valor inicial do tween</param>
        /// <param name="p_endValue">Valor final do tween</param>
        /// <param name="p_duration">Duração do tween</param>
        /// <param name="p_easeType">Modo de animação</param>
        /// <param name="p_callbackFinish">Callback executado ao final do tween</param>
        /// <returns></returns>
        void StartNewTween(Quaternion p_startValue, Quaternion p_endValue, float p_duration, EaseType p_easeType, Action<Quaternion> p_callbackUpdate, Action p_callbackFinish = null);
    }
}
