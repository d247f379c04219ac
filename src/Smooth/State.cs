/*
 * Holds one snapshot of a synced object's position, rotation, velocities and owner time in
 * milliseconds. A snapshot can be copied from another State, captured from a SmoothSync script and
 * its rigidbody, or blended between two snapshots.
 */
using UnityEngine;

namespace Smooth
{
    public class State
    {
        public bool syncPosition = true;
        public bool syncRotation = true;

        public int ownerTimestamp;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public State()
        {

        }

        public State(State state)
        {
            syncPosition = state.syncPosition;
            syncRotation = state.syncRotation;
            
            ownerTimestamp = state.ownerTimestamp;
            position = state.position;
            rotation = state.rotation;
            velocity = state.velocity;
            angularVelocity = state.angularVelocity;
        }

        public State(SmoothSync smoothSyncScript)
        {
            // Seconds are turned into truncated whole milliseconds, for example 12.3456 s becomes
            // 12345.
            ownerTimestamp = (int) (Time.realtimeSinceStartup * 1000);
            position = smoothSyncScript.getPosition();
            rotation = smoothSyncScript.getRotation();

            if (smoothSyncScript.hasRigdibody)
            {
                velocity = smoothSyncScript.rb.velocity;
                angularVelocity = smoothSyncScript.rb.angularVelocity;    
            }
            else if (smoothSyncScript.hasRigidbody2D)
            {
                velocity = smoothSyncScript.rb2D.velocity;
                // A 2D body's scalar angular velocity is placed on the z axis, the axis that 2D
                // rotation turns around.
                angularVelocity = new Vector3(0, 0, smoothSyncScript.rb2D.angularVelocity);
            }
            else
            {
                velocity = Vector3.zero;
                angularVelocity = Vector3.zero;
            }

        }

        /// <summary>
        /// The Unity Lerp calls clamp t to 0..1, and the sync flags keep their default true values.
        /// The timestamp is blended as a float and truncated, so 1000 and 1100 at t=0.25 give 1025.
        /// </summary>
        public static State Lerp(State start, State end, float t)
        {
            return new State
            {
                position = Vector3.Lerp(start.position, end.position, t),
                rotation = Quaternion.Lerp(start.rotation, end.rotation, t),
                velocity = Vector3.Lerp(start.velocity, end.velocity, t),
                angularVelocity = Vector3.Lerp(start.angularVelocity, end.angularVelocity, t),
                ownerTimestamp = (int) Mathf.Lerp(start.ownerTimestamp, end.ownerTimestamp, t)
            };
        }
    }
}
