using UnityEngine;

public class brushScript : MonoBehaviour {
	// Number of the brush, given by BrushPop when it is spawned.
	public int m_brushNum { get; private set; }

	public void SetBrushNum(int brushNum)
	{
		m_brushNum = brushNum;
	}
}
