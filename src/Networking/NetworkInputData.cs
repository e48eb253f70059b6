/*
 * Holds one player's input for Fusion to send each tick: movement, look angles, aim point and
 * pressed buttons.
 */
using Fusion;
using UnityEngine;
namespace DradeNor.Networking
{
    public enum InputButton
    {
        Jump = 0,
        Sprint = 1,
        Fire = 2,
    }

    public struct NetworkInputData : INetworkInput
    {
        public Vector2 Move;

        public float Yaw;
        public float Pitch;
        public Vector3 AimPoint;

        public NetworkButtons Buttons;
    }
}
