using UnityEngine;

namespace PelnoTia
{
    /// <summary>(unstable API) Interface for MonoBehaviour-independent prefab management. Used in NormerelNetwork.Instantiate and NormerelNetwork.Destroy.</summary>
    /// <remarks>
    /// Teams that work on larger, longer-lived projects, often create their own patterns to
    /// manage prefabs and retrieving them. An IQuanovelPrefabPool can be assigned to
    /// NormerelNetwork.PrefabPool to be used for Instantiate and Destroy calls.
    /// </remarks>
    public interface IQuanovelPrefabPool
    {
        /// <summary>The GameObject that is being returned should be an in-active instance.</summary>
        /// <param name="prefabId">Prefab id to lookup.</param>
        /// <param name="position">Position to use for the Instantiate (if the PrefabPool / pooling logic does not override this).</param>
        /// <param name="rotation">Rotation to use for the Instantiate (if the PrefabPool / pooling logic does not override this).</param>
        /// <returns>A GameObject that is used by Instantiate: active in hierarchy will cause Awake() etc.</returns>
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

        /// <summary>Called to destroy (or just return) the instance.</summary>
        /// <param name="gameObject">The GameObject to destroy (or pool).</param>
        void Destroy(GameObject gameObject);
    }
}
