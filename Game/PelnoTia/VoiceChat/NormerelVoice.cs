/*
 * Sends encoded voice over the network and routes received voice into playback, building on
 * NormerelVoiceBase. Outgoing packets go either to every other player (broadcast) or to a list of
 * player IDs kept here (multicast), and debug mode loops the voice back to the sender. Start
 * registers the receive handler with normerelView. Update polls the buffer timer and the chat
 * state each frame, and when the timer fires the voice is paused. The encode and decode hooks pass
 * straight through to the base class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using VoiceCore;

namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// Mobit Voice Chat Class.
    /// It is required to NormerelMicrophone component and AudioSource component
    /// </summary>
    [AddComponentMenu("Normerel Voice Chat/Normerel Voice")]
    [RequireComponent(typeof(NormerelMicrophone))]
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(NormerelStreamingPlayer))]
    public class NormerelVoice : NormerelVoiceBase {
        
        
        //-----------------------------------------------------------------------------------------
        // inspector Properties
        //-----------------------------------------------------------------------------------------
        private StreamType m_SendStreamType = StreamType.BROADCAST;
        public StreamType SendStreamType
        {
            get
            {
                return m_SendStreamType;
            } 
            
            set
            {
                m_SendStreamType = value;
            }
        }

        /// <summary>
        /// Player IDs targeted in multicast mode. The Add methods skip duplicates and null players,
        /// while SetMulticastTarget copies the given IDs as they are, duplicates included.
        /// </summary>
        private List<int> m_MulticastPlayerIdList = new List<int>();
        public void AddMulticastTarget(int targetPlayerId) {
            if(!m_MulticastPlayerIdList.Contains(targetPlayerId)) {
                m_MulticastPlayerIdList.Add(targetPlayerId);
            }
        }
        
        public void AddMulticastTarget(NormerelPlayer targetPlayer) {
            if(targetPlayer != null && !m_MulticastPlayerIdList.Contains(targetPlayer.ID)) {
                m_MulticastPlayerIdList.Add(targetPlayer.ID);
            }
        }

        public void RemoveMulticastTarget(int targetPlayerId) {
            if(m_MulticastPlayerIdList.Contains(targetPlayerId)) {
                m_MulticastPlayerIdList.Remove(targetPlayerId);
            }
        }

        public void RemoveMulticastTarget(NormerelPlayer targetPlayer) {
            if(targetPlayer != null && m_MulticastPlayerIdList.Contains(targetPlayer.ID)) {
                m_MulticastPlayerIdList.Remove(targetPlayer.ID);
            }
        }

        /// <summary>
        /// A null array leaves the current list unchanged; any other array replaces it.
        /// </summary>
        public void SetMulticastTarget(int[] targetPlayerIds) {
            if(targetPlayerIds != null) {
                m_MulticastPlayerIdList.Clear();
                foreach(var targetPlayerId in targetPlayerIds) {
                    m_MulticastPlayerIdList.Add(targetPlayerId);
                }
            }
        }

        public void SetMulticastTarget(NormerelPlayer[] targetPlayers) {
            if(targetPlayers != null) {
                m_MulticastPlayerIdList.Clear();
                foreach(var targetPlayer in targetPlayers) {
                    m_MulticastPlayerIdList.Add(targetPlayer.ID);
                }
            }
        }

        public void ClearMulticastTarget() {
            m_MulticastPlayerIdList.Clear();
        }

        public List<int> GetMulticastTarget() {
            // Returns the live list, so changes by the caller remain as targets.
            return m_MulticastPlayerIdList;
        }

        //-----------------------------------------------------------------------------------------
        // public method
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Get the instance of NormerelVoice
        /// </summary>
        /// <param name="component">Component</param>
        /// <returns>The instance of NormerelVoice / return null if the instance does not exist</returns>
        public static NormerelVoice Get(Component component)
        {
            // Looks the component up on the same GameObject; null input returns null.
            if (component == null)
            {
                return null;
            }

            return component.GetComponent<NormerelVoice>();
        }        
        
        
        //-----------------------------------------------------------------------------------------
        // Voice Streamer Scripts
        //-----------------------------------------------------------------------------------------   
        public override bool OnBeginEncode(int channels, int samplingRate) {
            return base.OnBeginEncode(channels, samplingRate);
        }
            
        public override bool OnPreEncode(float[] voice, int channels, int samplingRate) {
            return base.OnPreEncode(voice, channels, samplingRate);
        }

        public override void OnEndEncode() {
            base.OnEndEncode();
        }

        public override bool     OnBeginDecode(int channels, int samplingRate) {
            return base.OnBeginDecode(channels, samplingRate);
        }

        public override bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate) {
            return base.OnPreDecode(decodeVoice, channels, samplingRate);
        }

        public override void OnEndDecode () {
            base.OnEndDecode();
        }
        
        public override void OnSendVoice(bool debugMode, object[] header, byte[] voice) {
            switch(SendStreamType) {
                case StreamType.BROADCAST:
                    // In debug mode, broadcast sends only back to the sender; otherwise it goes to
                    // all others, so no explicit IDs are passed.
                    NormerelTargets targets = (debugMode == true) ? NormerelTargets.SenderOnly : NormerelTargets.Others;
                    NormerelNetwork.SendVoice(base.normerelView, targets, new int[0], header, voice);
                break;
                
                case StreamType.MULTICAST:
                // Each send works on a copy of the target list, so changes made for one send never
                // touch the stored list.
                List<int> targetPlayerIds = new List<int>(GetMulticastTarget());
                
                if(debugMode == true) {
                    if(!targetPlayerIds.Contains(NormerelNetwork.player.ID)) {
                        // The local player is added to this send's copy only, so it is no
                        // longer a target once debug mode ends.
                        targetPlayerIds.Add(NormerelNetwork.player.ID);
                    }
                }
                
                // Debug mode follows whether the local player is among this send's targets.
                // Listing the local player as a multicast target therefore turns debug mode on,
                // and leaving it out turns it off.
                if(targetPlayerIds.Contains(NormerelNetwork.player.ID)) {
                    m_DebugMode = true;
                }
                
                if(!targetPlayerIds.Contains(NormerelNetwork.player.ID)) {
                    m_DebugMode = false;
                }
                
                // An empty target list sends nothing.
                if(targetPlayerIds.Count > 0) {
                    NormerelNetwork.SendVoice(base.normerelView, NormerelTargets.LimitedPlayer, targetPlayerIds.ToArray(), header, voice);
                }
                break;
            }
        }
        
        private void OnRecievedVoice(object[] parameters, byte[] voice)
        {
            // Registered as the receive handler in Start; every received packet takes the base
            // playback path.
            this.PlaybackVoiceData(parameters, voice, false);
        }

        //-----------------------------------------------------------------------------------------
        // Streaming buffer timer control
        //-----------------------------------------------------------------------------------------
        public override void OnTimer(object param)
        {
            // The timer is disabled first because CheckElapsed would otherwise invoke this
            // callback on every later Update once the interval has passed.
            this.m_timer.SetEnabled(false);
            PauseVoice();

            Debug.Log(Private.PrivateClass.Text15());

            base.OnTimer(param);
        }
    
        //-----------------------------------------------------------------------------------------
        // Unity Lifecycle MonoBehaviour Methods
        //-----------------------------------------------------------------------------------------        
        public override void Awake()
        {
            base.Awake();
        }

        // Use this for initialization
        public override void Start()
        {
            base.Start();
            
            // The receive handler is registered after base start-up has run.
            this.normerelView.SetReceiveVoiceEvent(OnRecievedVoice);
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        public override void Update()
        {
            // IntervalTimer has no thread of its own, so polling it here each frame is what makes
            // OnTimer fire.
            if (this.m_timer != null)
            {
                this.m_timer.CheckElapsed();
            }
            UpdateChatState();
        }

        // OnDestroy
        public override void OnDestroy()
        {
            // Stops the timer before base teardown.
            this.m_timer.SetEnabled(false);

            base.OnDestroy();
        }
    }
}
