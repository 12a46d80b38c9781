/*
 * Declares the internal set of callbacks for networking events: connection, lobby, room, player,
 * property, instantiation and ownership changes. Each of its 25 methods has a same-named member in
 * NormerelNetworkingMessage, which also lists OnNormerelSerializeView. The two declare their
 * members in different orders, so a position in one can't be used to find the match in the other.
 * Several failures and changes arrive as an object[] bundle (codeAndMsg,
 * playerAndUpdatedParameters, viewAndPlayer) rather than as typed arguments, so handlers must
 * unpack them by position.
 */
using System.Collections;

namespace PelnoTia
{
    /// <summary>
    /// Every member is void and has no default body, so an implementing class must define all of
    /// them, even those it ignores.
    /// </summary>
    internal interface IQuanovelCallbacks
    {
        // NormerelPlayer（プレイヤー）がサーバーにログインした（認証が正常終了した）場合に呼ばれます。
        void OnConnectedToNormerel();

        // NormerelPlayer（プレイヤー）がルームを退室した際に呼ばれます（クライアント側の処理）。
        void OnLeftRoom();

        // ホストが退出したことにより、ホストが変更された時に呼ばれます。
        void OnHostChanged(NormerelPlayer newHost);

        // 新規ルーム作成に失敗した場合に呼ばれます。
        void OnCreateRoomFailed(object[] codeAndMsg);

        // 指定したルームへの入室に失敗した場合に呼ばれます。
        void OnJoinRoomFailed(object[] codeAndMsg);

        // ルームが作成された時に呼ばれます。
        void OnCreatedRoom();

        // ロビーに入る時に、呼ばれます。
        void OnJoinedLobby();

        // ロビーから離れた時に、呼ばれます。
        void OnLeftLobby();

        // サーバーへの接続に失敗した時に、呼ばれます。
        void OnConnectToServerFailed(DisconnectCause cause);

        // 切断された時に、呼ばれます。
        void OnDisconnectedFromServer();

        // （切断した際ではない）エラーなどによって、サーバーへの接続に失敗した時に、呼ばれます。
        void OnConnectionFail(DisconnectCause cause);

        // 所定の形式外レスポンスを受信した際に、呼ばれます。
        void OnCustomAuthenticationFailed(string rawData);

        // NormerelPlayer（Normerel Recorder以外）が指定したプレハブからインスタンス化した時、ローカル視点で呼ばれます。
        void OnNormerelInstantiate(NormerelMessageInfo info);

        // ルームのリストが更新された時に、ロビーにいるクライアントに対して、呼ばれます。
        void OnReceivedRoomListUpdate();

        // 自クライアントがルームに入室した時に、呼ばれます。
        void OnJoinedRoom();

        // 他のプレイヤーがルームに入室した時に、ルーム内の全てのクライアントで呼ばれます。
        void OnOtherPlayerConnected(NormerelPlayer newPlayer);

        // 他のプレイヤーが退出した時に、(クライアント側の処理として) ルーム内の全てのクライアントで呼ばれます。
        void OnOtherPlayerDisconnected(NormerelPlayer otherPlayer);

        // ランダムマッチングに失敗した時に、呼ばれます。
        void OnNormerelRandomJoinFailed(object[] codeAndMsg);

        // サーバーへの接続に成功した時に、ロビーのクライアントで呼ばれます。
        void OnConnectedToServer();

        // 接続数が上限に達し、ルーム作成が出来なかった時に、呼ばれます。
        void OnNormerelMaxConnectionReached();

        // ルームのカスタムプロパティに値が設定されたり、値が更新された時に、ルーム内の全クライアントで呼ばれます。
        // （自クライアントが呼び出した場合にも呼ばれます。）
        void OnNormerelCustomRoomParametersChanged(Hashtable parametersChanged);

        // プレイヤー属性を設定（更新）した時に、ルーム内の全クライアントで呼ばれます。
        // （自クライアント以外の他のクライアントで、切断されて、サーバーから自動的にProperty情報が削除された時も呼び出されます。）
        void OnNormerelPlayerParametersChanged(object[] playerAndUpdatedParameters);

        // 指定したプレイヤーIDへ送信が成功した際に呼ばれる。(ルーム未参加時に呼ばれます）。
        void OnUpdatedSearchPlayers();

        // NormerelViewの オーナー権所有のリクエストを受信した時に、呼ばれます。
        void OnOwnershipRequest(object[] viewAndPlayer);

        // LobbyDataが更新された時に、呼ばれます。
        void OnLobbyStatisticsUpdate();
    }
}
