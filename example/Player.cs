// Player: one player of the game in this process. It builds the demo scene the game's scripts
// expect (as the engine's editor scene and prefabs would), turns typed lines into what a player
// does, runs the frames and reports what changed as text lines. Only plain values cross its
// public surface, so tests can drive it from another load context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using AlneTec;
using PelnoTia;
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class Player
    {
        /// <summary>
        /// Printed for an unknown word, a wrong argument count, an unparsable number or a brush
        /// outside 1-3.
        /// </summary>
        private const string Help = "commands: Z | I | D | move X Y Z | draw SIZE | draw off | brush 1-3 | enter | exit | say TEXT | quit";

        private readonly List<string> m_Output = new List<string>();
        private readonly NormerelView m_SceneView;
        private readonly Text m_RoomText;
        private readonly GameObject m_DeleteButton;
        private readonly Image m_Gauge;
        private readonly GameObject m_Controller;
        private readonly Collider m_ControllerCollider;
        private readonly BrushPop[] m_Brushes = new BrushPop[3];

        // What was last seen, to report changes only.
        private readonly List<(bool created, GameObject obj, NormerelView view)> m_Spawns = new List<(bool, GameObject, NormerelView)>();
        private readonly Dictionary<GameObject, NormerelView> m_Views = new Dictionary<GameObject, NormerelView>();
        private readonly Dictionary<LineRenderer, int> m_Points = new Dictionary<LineRenderer, int>();
        private readonly Dictionary<GameObject, int> m_Layers = new Dictionary<GameObject, int>();
        private readonly Dictionary<brushScript, int> m_BrushNumbers = new Dictionary<brushScript, int>();
        private string m_Label = "";
        private string m_Room = "";
        private float m_Fill;

        public Player(string host, int port, string roomName, string micWav, string outWav)
        {
            NormerelNetworkSettings.NormerelServerSettings.ServerAddress = host;
            // Ports above 65535 wrap in this cast, for example 65536 becomes 0.
            NormerelNetworkSettings.NormerelServerSettings.ServerPort = (ushort)port;
            // An empty path counts as none.
            Microphone.InputWavFile = string.IsNullOrEmpty(micWav) ? null : micWav;
            AudioSource.OutputWavFile = string.IsNullOrEmpty(outWav) ? null : outWav;

            // The network object: connection, rooms, label; its scene view receives ReceiveFunc_String.
            GameObject network = new GameObject("NetworkObject");
            NetworkScript script = network.AddComponent<NetworkScript>();
            script.m_roomName = roomName;
            script.NotVr = false;
            network.AddComponent<VrNetworkObjInstanceScript>();
            m_SceneView = network.AddComponent<NormerelView>();
            m_SceneView.viewID = 1;
            m_SceneView.ownerId = 0;
            m_RoomText = new GameObject("RoomText").AddComponent<Text>();
            script.roomtext = m_RoomText;

            // The delete button: a root object, its button, its gauge and its sounds.
            m_DeleteButton = new GameObject("delete_Btn");
            GameObject button = Child(m_DeleteButton, "button");
            button.transform.localPosition = new Vector3(0, 0.013f, 0);
            m_Gauge = Child(m_DeleteButton, "gauge").AddComponent<Image>();
            ObjDeleteButton deleter = m_DeleteButton.AddComponent<ObjDeleteButton>();
            Set(deleter, "m_BtnObj", button);
            Set(deleter, "m_BtnDelGage", m_Gauge);
            Set(deleter, "m_audio", m_DeleteButton.AddComponent<AudioSource>());
            Set(deleter, "m_pushSe", AudioClip.Create("pushSe", 1, 1, 16000, false));
            Set(deleter, "m_deleteSe", AudioClip.Create("deleteSe", 1, 1, 16000, false));

            // The hand controller and the brush stands.
            m_Controller = new GameObject("controller") { tag = "controller" };
            m_ControllerCollider = m_Controller.AddComponent<Collider>();
            for (int n = 1; n <= 3; ++n) {
                m_Brushes[n - 1] = new GameObject("brushPop " + n).AddComponent<BrushPop>();
                // Numbers 1-3 match the index n - 1 used by the brush command.
                Set(m_Brushes[n - 1], "m_brushNum", n);
            }

            // Prefabs by name.
            Resources.Register("simplePlayer", () => Networked("simplePlayer"));
            for (int n = 1; n <= 3; ++n) {
                // A new local on each pass. The loop variable n is shared by all passes, so a
                // lambda capturing it would see 4 once the loop ends.
                string name = "on_brush " + n;
                Resources.Register("brushs/" + name, () => {
                    GameObject brush = Networked(name);
                    brush.AddComponent<brushScript>();
                    return brush;
                });
            }
            Resources.Register("vrPlayer", VrPlayer);

            // This baseline means only gauge crossings after construction are reported.
            m_Fill = m_Gauge.fillAmount;
            // These handlers only queue; the lines are printed in Collect once the frame ends.
            EngineLoop.ObjectCreated += obj => Spawned(true, obj);
            EngineLoop.ObjectDestroyed += obj => Spawned(false, obj);
        }

        /// <summary>Every line reported so far.</summary>
        public IReadOnlyList<string> Output { get { return m_Output; } }
        /// <summary>The OnGUI label of the last frame.</summary>
        public string Label { get { return m_Label; } }
        public string RoomText { get { return m_RoomText.text; } }

        public void Frame()
        {
            EngineLoop.Frame(1f / 60f);
            Collect();
        }

        /// <summary>Turns a typed line into what the player does (quit is the host program's).</summary>
        public void Command(string line)
        {
            // At most two parts, so "say" keeps the spaces of its text. A null or blank line
            // reaches the help line.
            string[] words = (line ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1] : "";
            try {
                switch (words.Length == 0 ? "" : words[0]) {
                case "Z": EngineLoop.PressKey(KeyCode.Z); return;
                case "I": EngineLoop.PressKey(KeyCode.I); return;
                case "D": EngineLoop.PressKey(KeyCode.D); return;
                case "enter": EngineLoop.Trigger(m_DeleteButton, m_ControllerCollider, true); return;
                case "exit": EngineLoop.Trigger(m_DeleteButton, m_ControllerCollider, false); return;
                case "say": m_SceneView.RPC("ReceiveFunc_String", NormerelTargets.All, rest); return;
                case "move": {
                    string[] xyz = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Break leads to the help line.
                    if (xyz.Length != 3) break;
                    Vector3 position = new Vector3(Number(xyz[0]), Number(xyz[1]), Number(xyz[2]));
                    m_Controller.transform.position = position;
                    AddLine pen = Pen();
                    // The pen follows only when this player's avatar exists.
                    if (pen) pen.transform.position = position;
                    return;
                }
                case "draw": {
                    AddLine pen = Pen();
                    if (!pen) { Print("no avatar of this player to draw with"); return; }
                    // Any other argument is read as a size; an empty one throws FormatException,
                    // which leads to the help line.
                    if (rest == "off") pen.SetDraw(false);
                    else pen.SetDrawSize(true, Number(rest));
                    return;
                }
                case "brush": {
                    int n = int.Parse(rest, CultureInfo.InvariantCulture);
                    // Out-of-range numbers lead to the help line.
                    if (n < 1 || n > m_Brushes.Length) break;
                    m_Brushes[n - 1].BrushPop_GetObj(m_Controller.transform);
                    return;
                }
                }
            } catch (Exception e) when (e is FormatException || e is OverflowException) {
                // falls through to the help line
            } catch (Exception e) {
                // Other failures print the error and skip the help line.
                Print("error: " + line + ": " + e.GetType().Name + ": " + e.Message);
                return;
            }
            Print(Help);
        }

        // ---- the scene ----

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static GameObject Networked(string name)
        {
            GameObject obj = new GameObject(name);
            obj.AddComponent<NormerelView>();
            return obj;
        }

        /// <summary>The avatar: head parts for MVrHead, a pen line for AddLine, delete by button, voice.</summary>
        private static GameObject VrPlayer()
        {
            GameObject avatar = Networked("vrPlayer");
            GameObject head = Child(avatar, "head");
            GameObject face = Child(avatar, "face");
            head.layer = 8;
            face.layer = 8;
            avatar.AddComponent<MVrHead>().m_changeLayerObjs = new[] { head, face };
            Set(avatar.AddComponent<AddLine>(), "m_line", Child(avatar, "pen").AddComponent<LineRenderer>());
            avatar.AddComponent<ButtonDeleteStey>();
            avatar.AddComponent<NormerelVoice>();
            return avatar;
        }

        /// <summary>Sets a private [SerializeField] field, as the engine's inspector does.</summary>
        private static void Set(object target, string field, object value)
        {
            // Private fields declared on a base class are not found this way and end in
            // MissingFieldException.
            FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (info == null) throw new MissingFieldException(target.GetType().Name, field);
            info.SetValue(target, value);
        }

        /// <summary>The AddLine of this player's own avatar, or null.</summary>
        private static AddLine Pen()
        {
            // If several avatars are this player's own, the first one listed wins.
            foreach (AddLine pen in UnityEngine.Object.FindObjectsOfType<AddLine>()) {
                if (pen.normerelView && pen.normerelView.isMine) return pen;
            }
            return null;
        }

        private static float Number(string text)
        {
            // Invariant culture: "0.5" parses in every locale, and "0,5" is not read as one half.
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // ---- what changed ----

        private void Spawned(bool created, GameObject obj)
        {
            // Destroyed objects carry no view here. They are reported only if their creation was
            // recorded in m_Views.
            NormerelView view = created ? obj.GetComponent<NormerelView>() : null;
            if (created && view == null) return;
            if (created) {
                foreach (MVrHead head in obj.GetComponents<MVrHead>()) {
                    // Layers recorded at creation so Collect reports only later changes.
                    foreach (GameObject part in head.m_changeLayerObjs) m_Layers[part] = part.layer;
                }
            }
            // The view id is given after the object is made, so it is read when the frame ends.
            m_Spawns.Add((created, obj, view));
        }

        private void Collect()
        {
            string label = string.Join(" ", EngineLoop.GuiLabels);
            if (label != m_Label) Print("label: " + (m_Label = label));
            if (m_RoomText.text != m_Room) Print("room: " + (m_Room = m_RoomText.text));

            foreach (var spawn in m_Spawns) {
                NormerelView view;
                if (spawn.created) {
                    m_Views[spawn.obj] = spawn.view;
                    Print("created " + spawn.obj.name + " view " + spawn.view.viewID + " owner " + spawn.view.ownerId);
                } else if (m_Views.Remove(spawn.obj, out view)) {
                    Print("removed " + spawn.obj.name + " view " + view.viewID);
                }
            }
            m_Spawns.Clear();

            foreach (LineRenderer line in UnityEngine.Object.FindObjectsOfType<LineRenderer>()) {
                NormerelView view = line.transform.root.GetComponent<NormerelView>();
                int seen;
                // A new line reads 0 here, so its first point is reported. A line that shrinks is
                // not reported, and keeps its old count until it grows past it.
                m_Points.TryGetValue(line, out seen);
                // Lines whose root has no NormerelView are skipped.
                if (view == null || line.positionCount <= seen) continue;
                m_Points[line] = line.positionCount;
                Print("line " + view.viewID + ": " + line.positionCount + " points, last " + line.GetPosition(line.positionCount - 1)
                    + ", width " + line.startWidth.ToString(CultureInfo.InvariantCulture));
            }

            foreach (MVrHead head in UnityEngine.Object.FindObjectsOfType<MVrHead>()) {
                foreach (GameObject part in head.m_changeLayerObjs) {
                    int seen;
                    // A part never seen before is reported with its current layer.
                    if (m_Layers.TryGetValue(part, out seen) && seen == part.layer) continue;
                    Print("layer " + part.name + " " + (m_Layers[part] = part.layer));
                }
            }

            foreach (brushScript brush in UnityEngine.Object.FindObjectsOfType<brushScript>()) {
                int seen;
                // A new brush reads 0 here, so brush number 0 is never reported.
                m_BrushNumbers.TryGetValue(brush, out seen);
                if (brush.m_brushNum == seen) continue;
                Print("brush " + brush.GetComponent<NormerelView>().viewID + " number " + (m_BrushNumbers[brush] = brush.m_brushNum));
            }

            float fill = m_Gauge.fillAmount;
            // Each mark is reported on an upward crossing. Going from 0.4 to 1 in one frame prints
            // both 0.5 and 1. Falling back below a mark and rising again reports it again.
            foreach (float mark in new[] { 0.5f, 1f }) {
                if (m_Fill < mark && fill >= mark) Print("delete gauge " + mark.ToString(CultureInfo.InvariantCulture));
            }
            m_Fill = fill;
        }

        private void Print(string line)
        {
            m_Output.Add(line);
        }
    }
}
