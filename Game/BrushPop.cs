using UnityEngine;

public class BrushPop : MonoBehaviour {
	[SerializeField]
	private int	 m_brushNum;

	// Use this for initialization
	void Start () {
				
	}
	
	// Update is called once per frame
	void Update () {
	}

	public GameObject BrushPop_GetObj(Transform trans)
	{
		GameObject obj = null;
		// Prefab path is built from the brush number, e.g. 2 gives "brushs/on_brush 2". The
		// spawned brush is then told its own number.
		obj = PelnoTia.NormerelNetwork.Instantiate ("brushs/on_brush " + m_brushNum, trans.position,trans.rotation, 0);
		obj.GetComponent<brushScript>().SetBrushNum(m_brushNum);
		return obj;
	}
}
