/*
 * Turns a physical button into a hold-to-confirm delete switch. A collider tagged controller
 * entering presses the button down and starts a per-frame counter that fills a gauge image, and
 * leaving resets the counter and gauge and raises the button. Once the counter passes m_delTime,
 * delete mode latches and is read by other scripts through GetDeleteMode until the controller
 * leaves.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjDeleteButton : MonoBehaviour {
  [SerializeField]
  private	GameObject	m_BtnObj;
  [SerializeField]
  private	Image		m_BtnDelGage;
  float	m_delTimer;

  [SerializeField]
  AudioSource m_audio;
  [SerializeField]
  AudioClip m_pushSe;
  [SerializeField]
  AudioClip m_deleteSe;

  bool m_delete;
  bool m_butOn;

  //deleteボタン戻り位置
  [SerializeField]
	float	m_BtnUp = 0.013f;
  //system破壊までの時間
  [SerializeField]
  int	m_delTime = 180;

  void SetSoundOneShot(AudioClip c)
  {
    if (!m_audio || !c)
    {
      return;
    }
    m_audio.PlayOneShot(c);
  }

  public bool GetDeleteMode()
  {
    return m_delete;
  }

  // Use this for initialization
  void Start () {
    if(!m_BtnDelGage)
		{
			return;
		}
    m_BtnDelGage.fillAmount = 0;
  }

  // Update is called once per frame
  void Update () {
    // Once latched, counting stops until OnTriggerExit clears the flag.
    if (m_delete)
    {
      return;
    }
    if (!m_BtnDelGage)
    {
      return;
    }

    if (m_butOn)
		{
			m_delTimer++;
      // The push sound plays once, on the tenth frame held.
      if(m_delTimer == 10)
      {
        SetSoundOneShot(m_pushSe);
      }
			// m_delTimer is a float, so the division is not truncated: 90 of 180 frames fills
			// half.
			m_BtnDelGage.fillAmount = m_delTimer / m_delTime;
			// With the default 180, delete mode sets on frame 181.
			if(m_delTime < m_delTimer)
			{
        m_delete = true;
        m_delTimer = 0;
          m_BtnDelGage.fillAmount = 0;
        SetSoundOneShot(m_deleteSe);
      }
		}
  }

	void OnTriggerEnter(Collider collider) {
    if (collider.tag != "controller")
    {
      return;
    }
		m_butOn = true;

    Vector3 pos =  m_BtnObj.transform.localPosition;
    // Local y 0 is the pressed position; exit restores m_BtnUp.
    m_BtnObj.transform.localPosition = new Vector3(pos.x, 0, pos.z);
  }
  
	void OnTriggerExit(Collider collider) {
    if (collider.tag != "controller")
    {
      return;
    }
    if (!m_BtnDelGage)
    {
      return;
    }
    m_butOn = false;
		m_delete = false;
		m_delTimer = 0;
		m_BtnDelGage.fillAmount = 0;
    Vector3 pos =  m_BtnObj.transform.localPosition;
    m_BtnObj.transform.localPosition = new Vector3(pos.x, m_BtnUp, pos.z);
  }
}
