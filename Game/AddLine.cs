/*
 * Draws a trail by appending this object's position to a LineRenderer while drawing is on. Update
 * calls RpcSend_DrawLine each frame, which throttles by frame count and minimum movement, then
 * sends the point and width to all room members or applies them locally.
 */
using UnityEngine;

public class AddLine : PelnoTia.MonoBehaviour {
	[SerializeField]
	private LineRenderer m_line;
	private int          m_lineCount;
	private bool m_drawing = false;

	private int   m_addTime  = 5;
	private int   m_addTimer = 10;
	private Vector3 m_oldPos = Vector3.zero;

	private int m_lineSize = 3;

	public void SetDraw(bool f)
	{
		m_drawing = f;
	}
  public void SetSize(float size)
  {
    m_line.startWidth = size;
    m_line.endWidth = size;
  }
  public void SetDrawSize(bool f,float size)
  {
    m_drawing = f;
    // Width grows with the cube of size: size 2 gives 2·2·2·0.05 = 0.4.
    m_line.startWidth = size*size*size*0.05f;
    m_line.endWidth = size * size * size * 0.05f;
  }

  void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(m_drawing)
		{
			RpcSend_DrawLine();
		}
	}

	public void RpcSend_DrawLine()
	{
		m_addTimer++;
		// The timer starts at 10, so the first call can add a point at once; after AddPoint resets
		// it to 0, the next point needs six more frames (6 > 5).
		if(m_addTime < m_addTimer){



			// Returning here leaves the timer unreset, so a point follows on the first frame the
			// object has moved 0.01 or more.
			if(Vector3.Distance(m_oldPos, transform.position) < 0.01f)
			{
				return;
			}
			m_oldPos = transform.position;

			if(PelnoTia.NormerelNetwork.inRoom)
			{
				normerelView.RPC("RPCRecv_DrawLine", PelnoTia.NormerelTargets.All, transform.position, m_line.startWidth);
			}
			else{
				RPCRecv_DrawLine(transform.position, m_line.startWidth);
			}
		}
	}

	[QuanovelRPC]
	private void RPCRecv_DrawLine(Vector3 pos, float size)
	{
		AddPoint(pos);
		// The received width applies to the whole line, so receivers match the sender's current
		// size.
		SetSize(size);
	}
	private void AddPoint(Vector3 pos)
	{
		m_line.SetVertexCount(m_lineCount + 1);
		m_line.SetPosition(m_lineCount, pos);
		m_lineCount++;

		m_addTimer = 0;
	}
}
