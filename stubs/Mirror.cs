// Stand-in for the Mirror networking library: no network, only the local player of this host's own client.
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }

        public virtual void OnStartLocalPlayer()
        {
        }
    }

    public static class NetworkServer
    {
        // As when a client joins: the spawned player's NetworkBehaviours become local, then start as the local player.
        public static void AddPlayerForConnection(GameObject player)
        {
            NetworkBehaviour[] behaviours = player.components.OfType<NetworkBehaviour>().ToArray();
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.isLocalPlayer = true;
            }
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartLocalPlayer();
            }
        }
    }
}
