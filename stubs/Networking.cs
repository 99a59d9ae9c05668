// Stand-in for Unity's UNET networking (not Unity): one process is host, server and local client at
// once, so an Rpc or Cmd method called directly just runs, as it does on a host.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => Host.localPlayer == gameObject;
    }

    public static class NetworkServer
    {
        // Set by the host: false stands for a client that is not the server.
        public static bool active;

        // Instantiate already put the object in this one scene; there is no other client to send it to.
        public static void Spawn(GameObject obj) { }
    }

    public class ClientRpc : System.Attribute { }

    public class Command : System.Attribute { }
}
