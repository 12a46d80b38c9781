/*
 * Manages the network session. Start sets rates, connects and prepares hidden room settings.
 * Update then reacts to connection state and keys each frame: Z connects when offline, joins when
 * outside a room and leaves when inside. The callbacks only update the status text drawn by OnGUI
 * and the room label. Once in a room, player objects are spawned through
 * VrNetworkObjInstanceScript until InstanceObj reports success, unless NotVr is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkScript : PelnoTia.MonoBehaviour {


	bool playerInstanceOk;
	public bool NotVr;
	public Text roomtext;
	private PelnoTia.RoomSettings settings;
	private string message;
	bool exitRoom = true;
	public string m_roomName = string.Empty;
	string m_projectRoomName = "MB_Demo002";

	// Use this for initialization
	void Start () {
		// フレーム当たりのパケット送信回数を10に設定
		PelnoTia.NormerelNetwork.sendRate = 10;

		// 秒間データ送信回数を60に設定
		PelnoTia.NormerelNetwork.updateStreamRate = 60;

		// 自動的にロビーに入るように設定
		PelnoTia.NormerelNetwork.autoJoinLobby = true;

		// normerel サーバに接続
		PelnoTia.NormerelNetwork.ConnectServer("vcroom_v1.0");

		// ルーム設定の初期化
		settings = new PelnoTia.RoomSettings();
		settings.maxPlayers = 10;   // 最大プレイヤー数を設定
		settings.isVisible = false;  // ロビーから見えないように設定
		settings.isOpen = true;     // 入室を許可するように設定

		// コメントの表示
		message = "開始";
	}

	void Update(){
		if(PelnoTia.NormerelNetwork.isConnect)
		{
			//ルームに入っていない
			if(!PelnoTia.NormerelNetwork.inRoom)
			{
				// Being fully out of a room re-arms spawning for the next join.
				exitRoom = true;

				if(Input.GetKeyDown(KeyCode.Z))
				{
					connectRoom1();
				}
			}		
			//ルームに入ったら
			else{
				// exitRoom is false only between ExitRoom and the actual leave, so nothing is
				// spawned into a room being left.
				if(!NotVr && exitRoom && !playerInstanceOk)
				{
					//座標初期化
					playerInstanceOk = GetComponent<VrNetworkObjInstanceScript>().InstanceObj();
					// A dot is appended on each attempt, so the status shows how many tries
					// spawning took.
					message += ".";
				}
				//退出
				if(Input.GetKeyDown(KeyCode.Z))
				{
					ExitRoom();
				}

				//初期化
				if(Input.GetKeyDown(KeyCode.I))
				{
					PelnoTia.NormerelNetwork.Instantiate("simplePlayer", new Vector3(0.1f, 0.8f, 0.0f), Quaternion.identity, 0);
				}
			}
		}
		//自動接続
		else if(Input.GetKeyDown(KeyCode.Z))
		{
			PelnoTia.NormerelNetwork.ConnectServer("vcroom_v1.0");
		}

	}

	// モノビット接続エラー
	void OnConnectToServerFailed() {}
	void OnConnectionFail(){}

	// モノビット接続完了
	void OnConnectedToNormerel() {
		message = "サーバー接続";
	}

	// ロビー接続完了
	void OnJoinedLobby() {
		message = "ロビー接続";
		roomtext.text = "lobby";
	}

	// ルーム入室完了
	void OnJoinedRoom() {
		message = "ルーム接続";
		roomtext.text = PelnoTia.NormerelNetwork.room.name;
	}

	// ルーム退出完了
	void OnLeftRoom() {
		message = "退室";
		if(roomtext)
		{
			roomtext.text = "exitRoom";
		}
	}

	// モノビット切断完了
	void OnDisconnectedFromServer() {
		message = "サーバー切断";
		// The room was left with the connection, so the avatar is spawned again on the next join.
		playerInstanceOk = false;
	}

	// ルーム接続メソッド
	public void connectRoom1() {
		if(!PelnoTia.NormerelNetwork.isConnect) return;

		// The room name is the project prefix plus m_roomName, so clients with the same m_roomName
		// meet in one room.
		PelnoTia.NormerelNetwork.JoinOrCreateRoom( m_projectRoomName + m_roomName, settings, null);
	}
	public void connectRoom2() {
		if(!PelnoTia.NormerelNetwork.isConnect) return;

		PelnoTia.NormerelNetwork.JoinOrCreateRoom( "o_room2", settings, null);
	}

	// ルーム退出メソッド
	public void ExitRoom() {
		if(!PelnoTia.NormerelNetwork.isConnect) return;
		if(!PelnoTia.NormerelNetwork.inRoom) return;

		// Player objects are deleted first, while still in the room.
		GetComponent<VrNetworkObjInstanceScript>().deleteObj();

		PelnoTia.NormerelNetwork.LeaveRoom();
		// Clearing the flag makes the next join spawn the player again.
		playerInstanceOk = false;
		exitRoom= false;
	}

	[QuanovelRPC]
	public void ReceiveFunc_String( string st)
	{
		message += st;
	}
	void OnGUI () 
	{
		GUILayout.BeginHorizontal ();
		GUILayout.Label(message);
		GUILayout.EndHorizontal ();
	}
}
