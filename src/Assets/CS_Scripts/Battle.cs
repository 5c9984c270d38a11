using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExitGames.Client.Photon;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Sends battle messages over the PhotonView and filters incoming ones by sender and battle stage
/// before passing them to BattleManager.
/// </summary>
public class BattleCommsManager : MonoBehaviour
{
    [SerializeField] BattleManager manager;

    private MatchData matchData { get { return GameMenuManager.matchData; } }
    public PhotonView photonView;
    int lastActionCounterReceived = 0;

    #region Sending RPCs

    public void SendMulliganCards(int[] mulliganCardsToDiscardId)
    {
        CustomDebug.LogWarning("Sending mulligan info to opponent. Count: " + mulliganCardsToDiscardId.Length);
        //Send to everybody, we need this mesage in any case.
        photonView.RPC("ReceiveEnemyMulligan", PhotonTargets.All, mulliganCardsToDiscardId);
    }

    public void RequestMulliganResend(int attemptsCount)
    {
        //Send to everybody, we need this mesage in any case.
        photonView.RPC("ReceiveRequestMulliganResend", PhotonTargets.All, attemptsCount);
    }

    public void ConfirmMulliganReceived(int[] mulliganCardsToDiscardId)
    {
        CustomDebug.Log("Sending Mulligan received Ack");
        //Send to everybody, we need this mesage in any case.
        photonView.RPC("ReceiveMulliganAck", PhotonTargets.All, mulliganCardsToDiscardId);
    }
    public void SendWrongRoomMessage()
    {
        //Send to everybody, we need this mesage in any case. But we test who sent it - only sent by others are processed.
        photonView.RPC("ReceiveWrongRoom", PhotonTargets.All);
    }
    
    public void RemoteSendPlayerAction(PlayerAction actionToSend)
    {
        //Send to everybody, we need this mesage in any case.
        photonView.RPC("ReceivePlayerAction", PhotonTargets.All, actionToSend.typ, actionToSend.act, actionToSend.tget, actionToSend.tgtd, actionToSend.pos, actionToSend.num);
    }

    public void ResendLostActions()
    {
        CustomDebug.Log("Send ReceiveResendLostActions, lastActionCounterReceived " + lastActionCounterReceived);
        //Send to everybody, we need this mesage in any situation. But we test who sent it - only sent by others are processed.
        photonView.RPC("ReceiveResendLostActions", PhotonTargets.All, lastActionCounterReceived);
    }

    public void SendForfeit()
    {
        //Send to everybody, we need this mesage in any case.
        photonView.RPC("ReceiveEnemyForfeit", PhotonTargets.All);
    }

    public void SendChatMessage(ChatMessage messageIndex)
    {
        // Sent as its int value and cast back to ChatMessage on receipt, so both clients need the
        // same enum ordering.
        photonView.RPC("ReceiveChatMessage", PhotonTargets.All, (int)messageIndex);
    }

    public void SendCardSeen(int uniqueInGameID)
    {
        photonView.RPC("ReceiveCardSeen", PhotonTargets.All, uniqueInGameID);
    }

    public void SendCardReorder(int uniqueInGameID, int newIndex)
    {
        photonView.RPC("ReceiveCardReorder", PhotonTargets.All, uniqueInGameID, newIndex);
    }

    #endregion

    #region Receiving RPCs

    [PunRPC]
    void ReceiveEnemyMulligan(int[] mulliganCardsToDiscardId, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveEnemyMulligan from sender " + mi.sender.NickName + ", battleStage " + manager.battleStage);
        // Every RPC here targets All, which includes the local client. The sender check drops our
        // own copy and messages from anyone but the opponent.
        if (mi.sender.NickName != matchData.opponentId) return;
        if (manager.battleStage != BattleStage.Mulligan) return;
        CustomDebug.Log("PunRPC ReceivedEnemyMulligan");
        manager.ReceiveEnemyMulligan(mulliganCardsToDiscardId);
    }

    [PunRPC]
    void ReceiveRequestMulliganResend(int attemptCounter, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveRequestMulliganResend; attemptCounter = " + attemptCounter + " from sender " + mi.sender.NickName + ", battleStage " + manager.battleStage);

        if (mi.sender.NickName != matchData.opponentId) return; //Request from opponent
        CustomDebug.LogWarning("PunRPC ReceiveRequestMulliganResend. Sending again. Attempt: " + attemptCounter);

        // There is no battleStage check, so a resend request is answered in any stage.
        manager.ResendMulligan();
    }

    [PunRPC]
    void ReceiveMulliganAck(int[] mulliganCardsToDiscardId, PhotonMessageInfo mi)
    {
        // Going into the Battle scene, but the opponent is already there and sends the Ack -> the opponent thinks we are in wrong room
        // -> we have to pass this message on and only process it when battleStage == BattleStage.Mulligan 
        CustomDebug.Log("ReceiveMulliganAck from sender " + mi.sender.NickName + ", battleStage " + manager.battleStage);
        if (mi.sender.NickName != matchData.opponentId) return;
        // Acks arriving before we reach the Mulligan stage are ignored rather than queued.
        if (manager.battleStage != BattleStage.Mulligan) return;
        CustomDebug.Log("PunRPC ReceiveMulliganAck");
        manager.ReceiveMulliganAck(mulliganCardsToDiscardId);
    }

    [PunRPC]
    void ReceiveWrongRoom(PhotonMessageInfo mi)
    {
        CustomDebug.Log("We are being told we are in wrong room by " + mi.sender.NickName + " while battleStage " + manager.battleStage);
        // Ignores our own copy and the real opponent's message. Only a third player in the room
        // can cancel the match this way.
        if (mi.sender.NickName == PhotonNetwork.player.NickName) return;
        if (mi.sender.NickName == matchData.opponentId) return;
        // We opponent says it's the wrong room and the player is not waiting for the opponent, we are in an invalid situation.
        // It might happen if the host cancels the match that he just launched,  and then disconnects and restart from Unity scene (dev test but maybe sometimes in abnormal conditions)
        CustomDebug.LogError("Player told he is in wrong room, and is not waiting for opponent, so cancelling match");
        manager.CancelMatchWithoutResult("ReceiveWrongRoom in battleStage " + manager.battleStage + ", matchType " + manager.matchType);
    }

    [PunRPC]
    void ReceivePlayerAction(int actionType, int actingCardID, int targetCardID, bool targeted, int cardPlayedPos, int actionCounter, PhotonMessageInfo mi)
    {
        if (mi.sender.NickName != matchData.opponentId) return;
        if (manager.battleStage != BattleStage.MatchProper) return;

        // Check if the action was received out of order!

        PlayerAction action = new PlayerAction(actionType, actingCardID, targetCardID, targeted, cardPlayedPos, actionCounter);

        // Check if we are out of order
        if (actionCounter <= lastActionCounterReceived)
        {
            CustomDebug.LogWarning("Received duplicate action " + actionType + ", actingCardID " + actingCardID + ", targetCardID " + targetCardID + ", action.ActionCounter " + actionCounter);
            return;
        }
        else
        if (actionCounter > lastActionCounterReceived + 1)
        {
            CustomDebug.LogWarning("Received action " + actionType + " ahead of time. actionCounter " + actionCounter + ", but lastActionCounterReceived " + lastActionCounterReceived);
            // The early action is discarded rather than buffered, so it only arrives through the
            // resend. Each further early arrival sends another request.
            ResendLostActions();
            return;
        }

        // Receiving actions in order
        lastActionCounterReceived = actionCounter;
        manager.ReceivePlayerAction(action);
    }

    [PunRPC]
    void ReceiveResendLostActions(int lastActionReceived, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveResendLostActions by " + mi.sender.NickName + " while battleStage " + manager.battleStage);
        if (mi.sender.NickName != matchData.opponentId) return;

        CustomDebug.LogWarning("ReceiveResendLostActions, lastActionReceived " + lastActionReceived + ", actions log count " + manager.playerActionsLog.Count);

        StartCoroutine(SyncLastPlayerActions(lastActionReceived));
    }

    /// <summary>
    /// Resends every logged entry from index lastActionReceived to the end, 0.3 seconds apart. With
    /// lastActionReceived 4 and 7 logged entries, indices 4, 5 and 6 go out. Overlapping requests
    /// start parallel coroutines, and the receiver's counter check drops the resulting duplicates.
    /// </summary>
    IEnumerator SyncLastPlayerActions(int lastActionReceived)
    {
        for (int i = lastActionReceived; i < manager.playerActionsLog.Count; i++)
        {
            CustomDebug.Log("Resend action " + i + ", " + (BattleActionType)manager.playerActionsLog[i].typ);
            RemoteSendPlayerAction(manager.playerActionsLog[i]);
            yield return new WaitForSeconds(0.3f);
        }
    }

    [PunRPC]
    void ReceiveEnemyForfeit(PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveEnemyForfeit from " + mi.sender.NickName);
        if (mi.sender.NickName != matchData.opponentId) return;
        manager.ReceiveEnemyForfeit();
    }

    [PunRPC]
    void ReceiveChatMessage(int messageIndex, PhotonMessageInfo mi)
    {
        if (mi.sender.NickName != matchData.opponentId) return;
        manager.DisplayChatMessage((ChatMessage)messageIndex, false);
    }

    [PunRPC]
    void ReceiveCardSeen(int uniqueInGameID, PhotonMessageInfo mi)
    {
        if (mi.sender.NickName != matchData.opponentId) return;
        manager.ShowEnemyCardSeen(uniqueInGameID);
    }

    [PunRPC]
    void ReceiveCardReorder(int uniqueInGameID, int newIndex, PhotonMessageInfo mi)
    {
        if (mi.sender.NickName != matchData.opponentId) return;
        manager.ShowEnemyHandReorder(uniqueInGameID, newIndex);
    }

    #endregion
   
}
