using UnityEngine;

public class VrNetworkObjInstanceScript : MonoBehaviour {
	// Prefab of the player's avatar, created on every client of the room.
	[SerializeField]
	private string m_prefabName = "vrPlayer";
	private GameObject m_instanceObj;

	// Creates the avatar at this object's place; false when it could not be created.
	public bool InstanceObj()
	{
		m_instanceObj = PelnoTia.NormerelNetwork.Instantiate(m_prefabName, transform.position, transform.rotation, 0);
		return m_instanceObj != null;
	}

	// Removes the avatar from every client.
	public void deleteObj()
	{
		if(!m_instanceObj)
		{
			return;
		}
		PelnoTia.NormerelNetwork.Destroy(m_instanceObj.GetComponent<AlneTec.NormerelView>());
		m_instanceObj = null;
	}
}
