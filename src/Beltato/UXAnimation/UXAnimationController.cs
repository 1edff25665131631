/*
 * Colour animations on UI images, grouped and ticked once per frame. The controller is one lazily
 * created object that survives scene loads; its indexer hands out a group per
 * AnimationInstanceType, and its Update passes the frame time to every group. A group blends its
 * image's colour between two parsed colours by an eased value, applying the start value as soon as
 * an animation is created. Each frame it advances and applies every animation, and drops any
 * non-looping animation that has run past its delay plus duration. A looping animation is removed
 * only after EndAnimationsOfType has cleared its loop flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Beltato.UXTween;

namespace Beltato.UXAnimation
{
    public enum AnimationInstanceType
    {
        PORTFOLIO_UI_CHANGE_LEVEL
    }

    public enum AnimationDataType
    {
        COLOR
    }

    /// <summary>
    /// UI animations grouped by the screen part they belong to; instance[type] gives the group.
    /// Created on first use and driven by its own Update.
    /// </summary>
    public class UXAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Unity's overloaded null check is also true once the object is destroyed, so a destroyed
        /// controller is replaced on next access.
        /// </summary>
        private static UXAnimationController _instance;

        public static UXAnimationController instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject g = new GameObject("UXAnimationController");
                    _instance = g.AddComponent<UXAnimationController>();
                    DontDestroyOnLoad(g);
                }
                return _instance;
            }
        }

        private readonly Dictionary<AnimationInstanceType, UXAnimationInstance> _dictInstances = new Dictionary<AnimationInstanceType, UXAnimationInstance>();

        public UXAnimationInstance this[AnimationInstanceType p_type]
        {
            get
            {
                UXAnimationInstance animationInstance;
                // Missing groups are created on read, so the indexer never returns null; groups
                // are never removed.
                if (!_dictInstances.TryGetValue(p_type, out animationInstance))
                {
                    animationInstance = new UXAnimationInstance();
                    _dictInstances.Add(p_type, animationInstance);
                }
                return animationInstance;
            }
        }

        private void Update()
        {
            foreach (UXAnimationInstance animationInstance in _dictInstances.Values)
            {
                animationInstance.Update(Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// A group of running animations.
    /// </summary>
    public class UXAnimationInstance
    {
        /// <summary>
        /// from and to are blend values, where 0 gives colorA and 1 gives colorB; elapsed also
        /// counts the delay.
        /// </summary>
        private class ColorAnimation
        {
            public Image target;
            public Color colorA;
            public Color colorB;
            public float from;
            public float to;
            public float duration;
            public float delay;
            public UXTween.EaseType easeType;
            public bool loop;
            public float elapsed;
        }

        private readonly List<ColorAnimation> _listColorAnimations = new List<ColorAnimation>();

        /// <summary>
        /// Animates the image's colour between p_hexColorA (at value 0) and p_hexColorB (at value
        /// 1), from value p_from to p_to over p_duration seconds after p_delay. A looping animation
        /// goes back and forth until it is ended.
        /// </summary>
        public void CreateColorAnimation(float p_from, float p_to, float p_duration, float p_delay, UXTween.EaseType p_easeType,
            Image p_target, bool p_loop, string p_hexColorA, string p_hexColorB)
        {
            ColorAnimation animation = new ColorAnimation
            {
                target = p_target,
                colorA = ParseHexColor(p_hexColorA),
                colorB = ParseHexColor(p_hexColorB),
                from = p_from,
                to = p_to,
                duration = p_duration,
                delay = p_delay,
                easeType = p_easeType,
                loop = p_loop
            };
            _listColorAnimations.Add(animation);
            // Applying the start value here shows the start colour at once, not one frame later.
            Apply(animation, p_from);
        }

        /// <summary>
        /// Running animations of the type stop looping and go from where they are to their end value
        /// with the given ease.
        /// </summary>
        public void EndAnimationsOfType(AnimationDataType p_dataType, UXTween.EaseType p_easeType)
        {
            if (p_dataType != AnimationDataType.COLOR)
            {
                return;
            }

            for (int i = 0; i < _listColorAnimations.Count; i++)
            {
                ColorAnimation animation = _listColorAnimations[i];
                // This must run before elapsed is reset. For example, a linear animation from 0 to
                // 1 that is halfway gets from = 0.5 and then runs from 0.5 to its end over a full
                // duration.
                animation.from = CurrentValue(animation);
                animation.easeType = p_easeType;
                animation.loop = false;
                animation.delay = 0f;
                animation.elapsed = 0f;
            }
        }

        public void Update(float p_deltaTime)
        {
            // Going backwards lets RemoveAt drop an item without skipping the next one.
            for (int i = _listColorAnimations.Count - 1; i >= 0; i--)
            {
                ColorAnimation animation = _listColorAnimations[i];
                animation.elapsed += p_deltaTime;
                Apply(animation, CurrentValue(animation));

                // On the last frame progress is at least 1 and the ease clamps it, so the applied
                // value is exactly to before removal.
                if (!animation.loop && animation.elapsed >= animation.delay + animation.duration)
                {
                    _listColorAnimations.RemoveAt(i);
                }
            }
        }

        private static float CurrentValue(ColorAnimation p_animation)
        {
            // During the delay the time is held at 0, so the value stays at from.
            float time = Mathf.Max(0f, p_animation.elapsed - p_animation.delay);
            // A zero duration jumps straight to the end value.
            float progress = p_animation.duration > 0f ? time / p_animation.duration : 1f;
            if (p_animation.loop)
            {
                // Forth on even cycles, back on odd ones.
                progress = progress % 2f;
                // Progress 1.3 becomes 0.7 on the way back, and progress 2.4 becomes 0.4.
                progress = progress > 1f ? 2f - progress : progress;
            }
            return Mathf.Lerp(p_animation.from, p_animation.to, EaseFunctions.Evaluate(p_animation.easeType, progress));
        }

        private static void Apply(ColorAnimation p_animation, float p_value)
        {
            // A missing image is skipped, but the animation keeps running until it ends.
            if (p_animation.target != null)
            {
                // Color.Lerp clamps the value, so values outside 0 to 1 give the end colours.
                p_animation.target.color = Color.Lerp(p_animation.colorA, p_animation.colorB, p_value);
            }
        }

        /// <summary>
        /// "RRGGBB" or "RRGGBBAA".
        /// </summary>
        private static Color ParseHexColor(string p_hex)
        {
            Color color;
            // The # prefix gives the HTML notation that TryParseHtmlString reads.
            ColorUtility.TryParseHtmlString("#" + p_hex, out color);
            return color;
        }
    }
}
