// Stand-in for Photon Fusion's NetworkCharacterController: the networked velocity and ground state over a CharacterController.
using UnityEngine;

namespace Fusion
{
    [RequireComponent(typeof(CharacterController))]
    public class NetworkCharacterController : NetworkBehaviour
    {
        public Vector3 Velocity { get; set; }
        public bool Grounded { get; set; }

        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue) transform.position = position.Value;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }
    }
}
