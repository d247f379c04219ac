// Stand-in for the Unity engine: Animator as a plain parameter store with one current state per layer and a
// timed transition (no controller or state machine: there is no art), its clip and transition info, and the
// legacy Animation component (data only).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Game time one transition lasts.</summary>
        private const float TransitionLength = 0.25f;

        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private Dictionary<int, AnimationClip> clips = new Dictionary<int, AnimationClip>();
        private bool inTransition;
        private bool transitionQueued;
        private float transitionStart;

        public void SetBool(string name, bool value)
        {
            Set(name, value);
        }

        public bool GetBool(string name)
        {
            return Get(name) is bool value && value;
        }

        public void SetInteger(string name, int value)
        {
            Set(name, value);
        }

        public int GetInteger(string name)
        {
            return Get(name) is int value ? value : 0;
        }

        public void SetFloat(string name, float value)
        {
            Set(name, value);
        }

        public float GetFloat(string name)
        {
            return Get(name) is float value ? value : 0f;
        }

        /// <summary>Sets the trigger; nothing consumes it here, it stays set until ResetTrigger.</summary>
        public void SetTrigger(string name)
        {
            Set(name, true);
        }

        public void ResetTrigger(string name)
        {
            parameters[name] = false;
        }

        /// <summary>Switches the layer to the state at once, as in the engine (no transition).</summary>
        public void Play(string stateName, int layer = -1)
        {
            SetState(stateName, layer);
        }

        /// <summary>Switches the layer to the state; a duration above zero also starts a transition.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1)
        {
            SetState(stateName, layer);
            if (normalizedTransitionDuration > 0f)
            {
                BeginTransition();
            }
        }

        /// <summary>Back to the defaults: no parameters set, every layer in its default idle state.</summary>
        public void Rebind()
        {
            parameters.Clear();
            clips.Clear();
            inTransition = false;
            transitionQueued = false;
        }

        /// <summary>The clip of the layer's current state: the last one played, or "Default_Layer{n}_Idle".</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip;
            if (!clips.TryGetValue(layerIndex, out clip))
            {
                clip = new AnimationClip { name = "Default_Layer" + layerIndex + "_Idle" };
                clips[layerIndex] = clip;
            }
            return new AnimatorClipInfo[] { new AnimatorClipInfo(clip) };
        }

        public bool IsInTransition(int layerIndex)
        {
            float progress;
            return Transitioning(out progress);
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            float progress;
            Transitioning(out progress);
            return new AnimatorTransitionInfo(progress);
        }

        private object Get(string name)
        {
            object value;
            parameters.TryGetValue(name, out value);
            return value;
        }

        private void Set(string name, object value)
        {
            parameters[name] = value;
            BeginTransition();
        }

        private void SetState(string stateName, int layer)
        {
            int index = layer < 0 ? 0 : layer;
            AnimationClip clip;
            if (!clips.TryGetValue(index, out clip) || clip.name != stateName)
            {
                clips[index] = new AnimationClip { name = stateName };
            }
        }

        /// <summary>Starts a transition, or queues one to follow the running one, so every change gets a full pass.</summary>
        private void BeginTransition()
        {
            float progress;
            if (Transitioning(out progress))
            {
                transitionQueued = true;
            }
            else
            {
                inTransition = true;
                transitionStart = Time.time;
            }
        }

        /// <summary>Whether a transition runs now, and how far it is (0..1).</summary>
        private bool Transitioning(out float progress)
        {
            float now = Time.time;
            while (inTransition && now >= transitionStart + TransitionLength)
            {
                if (transitionQueued)
                {
                    transitionStart += TransitionLength;
                    transitionQueued = false;
                }
                else
                {
                    inTransition = false;
                }
            }
            progress = inTransition ? Mathf.Clamp01((now - transitionStart) / TransitionLength) : 0f;
            return inTransition;
        }
    }

    /// <summary>A clip: only its name and length, as there is no animation data.</summary>
    public class AnimationClip : Object
    {
        private float duration = 1f;

        public float length
        {
            get { return duration; }
        }
    }

    public struct AnimatorClipInfo
    {
        private AnimationClip playing;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            playing = clip;
        }

        public AnimationClip clip
        {
            get { return playing; }
        }
    }

    public struct AnimatorTransitionInfo
    {
        private float progress;

        internal AnimatorTransitionInfo(float normalizedTime)
        {
            progress = normalizedTime;
        }

        public float normalizedTime
        {
            get { return progress; }
        }
    }

    /// <summary>The legacy animation component, data only: it records that it was played.</summary>
    public class Animation : Behaviour
    {
        private string played;

        public bool isPlaying
        {
            get { return played != null; }
        }

        public bool Play()
        {
            played = string.Empty;
            return true;
        }

        public bool Play(string animation)
        {
            played = animation;
            return true;
        }
    }
}
