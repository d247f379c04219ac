// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates and UnityEvent with runtime listeners).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Listeners are kept as one combined delegate in a plain field, so copying the event copies its
    /// listeners and a listener added while invoking runs from the next Invoke on.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private protected Delegate m_Calls;

        public void RemoveAllListeners()
        {
            m_Calls = null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_Calls = Delegate.Combine(m_Calls, call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls = Delegate.Remove(m_Calls, call);
        }

        public void Invoke()
        {
            ((UnityAction)m_Calls)?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            m_Calls = Delegate.Combine(m_Calls, call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls = Delegate.Remove(m_Calls, call);
        }

        public void Invoke(T0 arg0)
        {
            ((UnityAction<T0>)m_Calls)?.Invoke(arg0);
        }
    }
}
