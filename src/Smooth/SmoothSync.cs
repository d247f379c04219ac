using System.Collections.Generic;
using UnityEngine;

namespace Smooth
{
    /// <summary>
    /// Keeps a networked object's transform in step on every client. The owner sends its State
    /// sendRate times a second as RPC Ids.RPC_SMOOTH_SYNC, unreliably since a newer state replaces
    /// a lost one. The other clients buffer the states by owner time and show the object
    /// interpolationBackTime seconds late, blended between the two states around that time.
    /// </summary>
    public class SmoothSync : NetBehaviour
    {
        /// <summary>
        /// Timestamp 4, position 12, rotation 16, velocity 12, angular velocity 12.
        /// </summary>
        private const int STATE_SIZE = 56;
        private const int MAX_STATES = 30;

        public float sendRate = 20f;
        public float interpolationBackTime = 0.1f;

        [HideInInspector]
        public Rigidbody rb;
        [HideInInspector]
        public bool hasRigdibody;
        [HideInInspector]
        public Rigidbody2D rb2D;
        [HideInInspector]
        public bool hasRigidbody2D;

        /// <summary>
        /// Received states, oldest first.
        /// </summary>
        private List<State> states = new List<State>();
        /// <summary>
        /// Local time minus owner time in seconds, averaged over the received states.
        /// </summary>
        private float timeOffset;
        private float lastSendTime = float.MinValue;

        private void Awake()
        {
            this.rb = GetComponent<Rigidbody>();
            this.hasRigdibody = this.rb != null;
            this.rb2D = GetComponent<Rigidbody2D>();
            this.hasRigidbody2D = this.rb2D != null;
        }

        private void Update()
        {
            if (isLocalPlayer)
            {
                if (Time.time - this.lastSendTime >= 1f / this.sendRate)
                {
                    this.lastSendTime = Time.time;
                    SendState(new State(this));
                }
            }
            else if (this.states.Count > 0)
            {
                ApplyState(GetInterpolatedState());
            }
        }

        public Vector3 getPosition()
        {
            return transform.position;
        }

        public Quaternion getRotation()
        {
            return transform.rotation;
        }

        private void SendState(State state)
        {
            netIdentity.connection.SendUnreliable(NetUtil.QuickWrite(w =>
            {
                w.Write((byte)NetworkManager.PacketId.RPC);
                w.Write(Ids.RPC_SMOOTH_SYNC);
                w.Write(state.ownerTimestamp);
                NetUtil.Write(w, state.position);
                w.Write(state.rotation.x);
                w.Write(state.rotation.y);
                w.Write(state.rotation.z);
                w.Write(state.rotation.w);
                NetUtil.Write(w, state.velocity);
                NetUtil.Write(w, state.angularVelocity);
            }));
        }

        [NetRpc(Ids.RPC_SMOOTH_SYNC)]
        private void RpcSmoothSync(byte[] data)
        {
            if (isLocalPlayer || data == null || data.Length != STATE_SIZE)
            {
                return;
            }
            State state = new State();
            NetUtil.QuickRead(data, r =>
            {
                state.ownerTimestamp = r.ReadInt32();
                NetUtil.ReadVector3(r, ref state.position);
                state.rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                NetUtil.ReadVector3(r, ref state.velocity);
                NetUtil.ReadVector3(r, ref state.angularVelocity);
            });

            float offset = Time.realtimeSinceStartup - state.ownerTimestamp / 1000f;
            this.timeOffset = this.states.Count == 0 ? offset : Mathf.Lerp(this.timeOffset, offset, 0.1f);

            // States can arrive out of order, so each is inserted at its place.
            int i = this.states.Count;
            while (i > 0 && this.states[i - 1].ownerTimestamp > state.ownerTimestamp)
            {
                i--;
            }
            this.states.Insert(i, state);
            if (this.states.Count > MAX_STATES)
            {
                this.states.RemoveAt(0);
            }
        }

        /// <summary>
        /// Drops the states the render time has passed, keeping the last one before it. Before the
        /// oldest or after the newest state, that state is held.
        /// </summary>
        private State GetInterpolatedState()
        {
            int renderTime = (int)((Time.realtimeSinceStartup - this.timeOffset - this.interpolationBackTime) * 1000);
            while (this.states.Count > 1 && this.states[1].ownerTimestamp <= renderTime)
            {
                this.states.RemoveAt(0);
            }
            State from = this.states[0];
            if (this.states.Count == 1 || renderTime <= from.ownerTimestamp)
            {
                return from;
            }
            State to = this.states[1];
            return State.Lerp(from, to, (renderTime - from.ownerTimestamp) / (float)(to.ownerTimestamp - from.ownerTimestamp));
        }

        private void ApplyState(State state)
        {
            transform.position = state.position;
            transform.rotation = state.rotation;
            if (this.hasRigdibody)
            {
                this.rb.velocity = state.velocity;
                this.rb.angularVelocity = state.angularVelocity;
            }
            else if (this.hasRigidbody2D)
            {
                this.rb2D.velocity = state.velocity;
                this.rb2D.angularVelocity = state.angularVelocity.z;
            }
        }
    }
}
