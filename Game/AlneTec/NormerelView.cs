using System;
using System.Collections;
using System.Reflection;

namespace AlneTec
{
    /// <summary>
    /// Used to define the reliability of a serialization.
    /// Use ReliableDeltaCompressed for low-frequency messages as it ensures updates using a delta
    /// algorithm/updated only when data changed.
    /// </summary>
    public enum ViewSynchronization
    {
        /// <summary>
        /// Off is 0, so a zero-initialized setting sends nothing. Values are explicit; keep them
        /// stable, because Unity stores serialized enum fields as their number.
        /// </summary>
        Off = 0,
        ReliableDeltaCompressed = 1,
        Unreliable = 2,
        UnreliableOnChange = 3,
    }

    /// <summary>
    /// Defines how ownership of a view can be transferred.
    /// </summary>
    public enum OwnershipOption
    {
        /// <summary>Ownership can't be obtained. Is locked.</summary>
        Fixed = 0,

        /// <summary>Ownership can be taken away from the current owner who can't object.</summary>
        Takeover = 1,

        /// <summary>Ownership can be requested with the current owner keeping the right to object.</summary>
        Request = 2,
    }

    /// <summary>
    /// The network identity of an object: its view id, the player that owns it, and the RPC and
    /// voice calls that reach the object with the same view id on the other clients.
    /// </summary>
    public class NormerelView : UnityEngine.MonoBehaviour
    {
        public int viewID;
        public int ownerId;
        /// <summary>Set when the object was created through the network, which also removes it.</summary>
        internal string prefabName;
        private Action<object[], byte[]> m_ReceiveVoice;

        public bool isMine
        {
            get { return PelnoTia.NormerelNetwork.player != null && ownerId == PelnoTia.NormerelNetwork.player.ID; }
        }

        public static NormerelView Find(int viewID)
        {
            foreach (NormerelView view in UnityEngine.Object.FindObjectsOfType<NormerelView>()) {
                if (view.viewID == viewID) {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the [QuanovelRPC] method of this object on the target clients. All and
        /// AllBuffered run it here at once; LimitedPlayer takes the player as the last parameter.
        /// </summary>
        public void RPC(string methodName, PelnoTia.NormerelTargets target, params object[] parameters)
        {
            if (parameters == null) {
                parameters = new object[0];
            }
            int[] targetIds = null;
            bool buffered = false;
            switch (target) {
            case PelnoTia.NormerelTargets.AllBuffered:
                buffered = true;
                target = PelnoTia.NormerelTargets.All;
                break;
            case PelnoTia.NormerelTargets.OthersBuffered:
                buffered = true;
                target = PelnoTia.NormerelTargets.Others;
                break;
            case PelnoTia.NormerelTargets.LimitedPlayer:
                targetIds = new int[] { ((PelnoTia.NormerelPlayer)parameters[parameters.Length - 1]).ID };
                Array.Resize(ref parameters, parameters.Length - 1);
                break;
            }
            if (target == PelnoTia.NormerelTargets.All || target == PelnoTia.NormerelTargets.SenderOnly) {
                ExecuteRpc(methodName, parameters);
            }
            if (target == PelnoTia.NormerelTargets.SenderOnly || !PelnoTia.NormerelNetwork.inRoom) {
                return;
            }
            Hashtable rpc = new Hashtable();
            rpc[(byte)PelnoTia.Definitions.QuanovelRPCCode.ViewID] = viewID;
            rpc[(byte)PelnoTia.Definitions.QuanovelRPCCode.LevelPrefix] = (short)0;
            rpc[(short)PelnoTia.Definitions.QuanovelRPCCode.MethodName] = new object[] { methodName };
            rpc[(short)PelnoTia.Definitions.QuanovelRPCCode.MethodParameters] = parameters;
            PelnoTia.NormerelNetwork.networkingPeer.SendRpcFromHashtable(buffered, true, true, PelnoTia.NormerelNetwork.player.ID, target, targetIds, rpc);
        }

        internal void ExecuteRpc(string methodName, object[] parameters)
        {
            foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>()) {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.IsDefined(typeof(QuanovelRPC), true)) {
                    method.Invoke(behaviour, parameters);
                }
            }
        }

        public void SetReceiveVoiceEvent(Action<object[], byte[]> handler)
        {
            m_ReceiveVoice = handler;
        }

        internal void ReceiveVoice(object[] header, byte[] voice)
        {
            if (m_ReceiveVoice != null) {
                m_ReceiveVoice(header, voice);
            }
        }
    }
}
