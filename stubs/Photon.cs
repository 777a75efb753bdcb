// Stand-in for Photon PUN: offline unless the host switches it on. A view belongs to its owner's
// client (IsMine) while offline or when the owner is this client, actor 1; RPC calls the named
// [PunRPC] method on the view's own object, as the only client there is.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        public const int LocalActorNr = 1;
        public static bool IsConnected { get; set; }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public int OwnerActorNr;

        public bool IsMine { get { return !PhotonNetwork.IsConnected || OwnerActorNr == PhotonNetwork.LocalActorNr; } }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var c in GetComponents<MonoBehaviour>())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.GetCustomAttribute<PunRPC>() != null);
                if (m == null) continue;
                m.Invoke(c, parameters);
                return;
            }
            throw new MissingMethodException("PhotonView with ID " + ViewID + " has no RPC method " + methodName);
        }
    }
}
