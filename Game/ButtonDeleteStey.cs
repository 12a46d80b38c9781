/*
 * Destroys this object half a second after an RPC to all targets, which is sent when the delete
 * button reports delete mode or D is pressed.
 */
using UnityEngine;

public class ButtonDeleteStey : PelnoTia.MonoBehaviour {
	ObjDeleteButton m_deleteBtn;

  // Use this for initialization
  void Start () {
    GameObject deleteBtn = GameObject.Find("/delete_Btn");
		m_deleteBtn = deleteBtn.GetComponent<ObjDeleteButton>();
	}
  
  // Update is called once per frame
  void Update () {
    //delete呼び出し
    if (m_deleteBtn.GetDeleteMode())
    {
      // Sent on every frame while delete mode stays set.
      normerelView.RPC("RpcRecv_Del", PelnoTia.NormerelTargets.All, null);
    }

    if(Input.GetKeyDown(KeyCode.D))
    {
      normerelView.RPC("RpcRecv_Del", PelnoTia.NormerelTargets.All, null);
    }
  }
  
  [QuanovelRPC]
  private void RpcRecv_Del()
  {
    Destroy(gameObject, 0.5f);
  }

}
