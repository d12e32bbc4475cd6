// The host's side of a game session: the Android activity around the game, frames at 60 a second,
// and the typed commands turned into taps, clicks and keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ketchapp.KetchappPromo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Each input method acts and then runs one frame, so its effects can be read as soon as it
    /// returns; the constructor has to run first, since it installs the log output and the activity
    /// handler that the other methods depend on.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// One frame is about 0.0167 s, so Wait(1.5f) runs 90 frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        // the rewarded videos of the activity: id -> the object that asked and its reward message
        static readonly Dictionary<string, (Type type, string message)> Rewards = new Dictionary<string, (Type, string)>
        {
            { "1", (typeof(WheelOfFortuneManager), "SuccessSpinAgain") },
            { "2", (typeof(StartScreenDoubleCoinGain), "SuccessOnDouble") },
            { "3", (typeof(EndScreenMultiplyGain), "SuccessMultiply") },
            { "4", (typeof(DeathScreenReviveOrSkip), "Revive") },
            { "5", (typeof(SC_ShopScreen), "SuccessEarnMoney") },
            { "6", (typeof(DeathScreenReviveOrSkip), "SkipLevel") },
        };

        /// <summary>
        /// Receives the activity's messages, the help text and Show's output; the constructor also
        /// makes it the game's Debug output.
        /// </summary>
        readonly Action<string> print;
        /// <summary>
        /// Remembered so that Key can send the current button state along with the key, which keeps
        /// a held press held while a key goes in.
        /// </summary>
        bool mouseHeld;

        /// <summary>The rewarded video the activity was asked for and that the player has not watched yet.</summary>
        public string PendingVideo { get; private set; }
        /// <summary>
        /// Counts the activity's "showInters" calls; tests compare it to see whether an
        /// interstitial was requested.
        /// </summary>
        public int Interstitials { get; private set; }

        /// <summary>Starts the game as the player would: scene 0, whose Loader loads the others.</summary>
        public Session(string persistentDataPath, Action<string> print)
        {
            this.print = print;
            Host.Reset();
            Host.SetPersistentDataPath(persistentDataPath);
            Debug.Output = print;
            // With a handler set, currentActivity.Call goes here instead of being logged.
            AndroidJavaObject.ActivityHandler = OnActivity;
            Scenes.Register();
            SceneManager.LoadScene(0);
            // The loader in scene 0 gets three frames before the first command runs.
            for (int i = 0; i < 3; i++) Frame();
        }

        /// <summary>
        /// Method names other than these two are ignored. A later showVideo replaces an unwatched
        /// one.
        /// </summary>
        void OnActivity(string method, object[] args)
        {
            if (method == "showInters")
            {
                Interstitials++;
                print("[Activity] interstitial shown");
            }
            else if (method == "showVideo")
            {
                PendingVideo = (string)args[0];
                print("[Activity] rewarded video " + PendingVideo + " ready: 'ad' watches it");
            }
        }

        public void Frame() => Host.Frame(FrameTime);

        public void Wait(float seconds)
        {
            // Rounds to the nearest whole frame: 0.7 s gives 42 frames, and anything under half a
            // frame, or negative, gives none.
            for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--) Frame();
        }

        public void Press() { mouseHeld = true; Host.SetInput(true); Frame(); }
        public void Release() { mouseHeld = false; Host.SetInput(false); Frame(); }
        public void Key(KeyCode key) { Host.SetInput(mouseHeld, key); Frame(); }

        /// <summary>
        /// Matches the GameObject name exactly and keeps only enabled components on active objects;
        /// the order is whatever FindObjectsOfType returns, and Click's index depends on it.
        /// </summary>
        static IEnumerable<T> Active<T>(string name) where T : Behaviour =>
            Object.FindObjectsOfType<T>().Where(b => b.name == name && b.isActiveAndEnabled);

        /// <summary>Clicks the index-th active, interactable button of that name.</summary>
        public bool Click(string name, int index = 0)
        {
            // The index counts only the interactable matches, so index 1 is the second of them; a
            // negative index acts as 0.
            var button = Active<Button>(name).Where(b => b.interactable).Skip(index).FirstOrDefault();
            if (button == null) return false;
            // Calls the listeners directly, the way a finished tap would, and then gives the game
            // one frame to react.
            button.onClick.Invoke();
            Frame();
            return true;
        }

        public bool Toggle(string name)
        {
            var toggle = Active<Toggle>(name).FirstOrDefault();
            if (toggle == null) return false;
            // Flipping the value always changes it, so onValueChanged fires every time.
            toggle.isOn = !toggle.isOn;
            Frame();
            return true;
        }

        /// <summary>The pending rewarded video is watched to its end: the activity sends the reward to the object that asked.</summary>
        public bool WatchAd()
        {
            // With no known id the pending video is kept and nothing happens.
            if (PendingVideo == null || !Rewards.TryGetValue(PendingVideo, out var reward)) return false;
            // The type must match exactly, so a subclass of the asking type is not found.
            var target = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.GetType() == reward.type);
            // Cleared before the target check, so a video whose asker has gone is dropped rather
            // than kept for later.
            PendingVideo = null;
            if (target == null) return false;
            // SendMessage calls the method of that name on every component of the target's
            // GameObject.
            target.gameObject.SendMessage(reward.message);
            Frame();
            return true;
        }

        public void Gdpr(bool accepted)
        {
            KetchappPromotion.AnswerGDPR(accepted);
            Frame();
        }

        /// <summary>What a player would see: the active screens with their texts, toggles and buttons, and the state of the run.</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            // Only these three canvases, looked up by name, are listed; any that is missing is
            // skipped.
            foreach (var canvas in new[] { "Canvas", "ShopCanvas", "MissionsCanvas" }.Select(GameObject.Find).Where(c => c != null))
            {
                // Only the direct children of a canvas count as screens, and the inactive ones are
                // left out.
                foreach (Transform screen in canvas.transform)
                {
                    if (!screen.gameObject.activeInHierarchy) continue;
                    // Empty texts are skipped and line breaks become spaces, so each screen stays
                    // on one output line.
                    var texts = screen.GetComponentsInChildren<Text>().Where(t => t.enabled && t.text != "").Select(t => t.name + "=" + t.text.Replace("\n", " "));
                    var toggles = screen.GetComponentsInChildren<Toggle>().Where(t => t.enabled).Select(t => t.name + "=" + (t.isOn ? "on" : "off"));
                    // Buttons that share a name are listed once; Click's index tells them apart.
                    var buttons = screen.GetComponentsInChildren<Button>().Where(b => b.enabled && b.interactable).Select(b => b.name).Distinct();
                    // Each skin is shown as "{name (locked) *}": "(locked)" unless it is bought,
                    // and "*" when its "Selected" child is active.
                    var skins = screen.GetComponentsInChildren<SC_SkinButton>().Select(s => s.cl_buyable_item.s_unique_name
                        + (s.cl_buyable_item.buyable_status == SO_Shop.CL_BuyableItem.e_buyableStatus.Bought ? "" : " (locked)")
                        + (s.transform.Find("Selected").gameObject.activeSelf ? " *" : ""));
                    // Texts appear as name=value, toggles as name=on/off, buttons in [ ] and skins
                    // in { }; tests search for entries such as "[ReviveButton]".
                    var all = texts.Concat(toggles).Concat(buttons.Select(b => "[" + b + "]")).Concat(skins.Select(s => "{" + s + "}")).ToList();
                    if (all.Count > 0) sb.AppendLine(screen.name + ": " + string.Join("  ", all));
                }
            }
            var player = MainCharacter.Instance;
            if (player != null)
            {
                // Reads the private DoAction delegate and strips "DoAction" from its method name,
                // so DoActionFly becomes "Fly"; a null delegate gives an empty mode.
                var mode = (Delegate)typeof(MainCharacter).GetField("DoAction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(player);
                // Invariant culture keeps the decimal point the same whatever the machine's
                // locale.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "player: position {0} mode {1} rank {2}  coins {3} collected {4}  level {5}",
                    player.transform.position, mode?.Method.Name.Replace("DoAction", ""), Rankings.Instance.playerRanking,
                    GameManager.Instance.currentCoins, GameManager.Instance.collectedCoins, SC_SaveManager.saveContainer.i_levels));
            }
            return sb.ToString().TrimEnd();
        }

        public const string Help = "commands: wait <seconds> | press | release | tap | key <KeyCode> | click <name> [n] | toggle <name> | ad | gdpr yes|no | show | quit";

        /// <summary>Runs one typed command; false on quit.</summary>
        public bool Run(string line)
        {
            // Splits off only the first word: "click Play Button 2" gives "click" and "Play Button
            // 2".
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and keeps the session running.
            if (words.Length == 0) return true;
            string arg = words.Length > 1 ? words[1].Trim() : "";
            bool ok = true;
            switch (words[0])
            {
                // Parsed with the invariant culture, so "1.5" works everywhere; a bad number sets
                // ok to false.
                case "wait": ok = float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds); if (ok) Wait(seconds); break;
                case "press": Press(); break;
                case "release": Release(); break;
                case "tap": Press(); Release(); break;
                // Case-insensitive, so "space" finds KeyCode.Space.
                case "key": ok = Enum.TryParse(arg, true, out KeyCode key); if (ok) Key(key); break;
                case "click":
                    var parts = arg.Split(' ');
                    // The last word counts as an index only when it is an integer and more words
                    // come before it: "click Retry 2" gives Retry at index 2, while "click 2"
                    // looks for a button named "2".
                    bool indexed = parts.Length > 1 && int.TryParse(parts[^1], out _);
                    ok = Click(indexed ? string.Join(" ", parts[..^1]) : arg, indexed ? int.Parse(parts[^1]) : 0);
                    break;
                case "toggle": ok = Toggle(arg); break;
                case "ad": ok = WatchAd(); break;
                // Anything except exactly "yes" counts as a refusal.
                case "gdpr": Gdpr(arg == "yes"); break;
                case "show": print(Show()); break;
                case "quit": return false;
                // An unknown command prints the help text and returns early, so it skips the "?"
                // message.
                default: print(Help); return true;
            }
            // Only the wait, key, click, toggle and ad commands can fail and report here.
            if (!ok) print("? " + line.Trim() + ": nothing to do that with");
            return true;
        }
    }
}
