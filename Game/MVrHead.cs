using UnityEngine;

public class MVrHead : PelnoTia.MonoBehaviour {
	public  GameObject[] m_changeLayerObjs;

	// Use this for initialization
	void Start () {
		// Only copies owned by other players move to layer 0; the owner keeps the layers set in
		// the editor.
		if(!normerelView.isMine)
		{
			foreach(GameObject changeLayerObj in m_changeLayerObjs)
			{
				changeLayerObj.layer = 0;
			}
		}
	}

	// Update is called once per frame
	void Update () {
	}
}
