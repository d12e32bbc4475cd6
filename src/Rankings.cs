/*
 * Keeps a live race standing for the player and every AI racer, recomputed each frame from who has
 * finished, who can no longer trigger, and how far along the z axis each racer is. Racers sit in
 * three ordered lists: finished, still playing and out. Places are handed out by walking those
 * lists in that order. The player's own place is computed separately and skipped over in that
 * numbering. Each AI's place goes to its RankingAI wrapper, which shows a crown for first and a
 * text label otherwise, while the player's crown and bump animation are driven here when the
 * player's place changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Rankings : MonoBehaviour {
    public static Rankings Instance { get; private set; }
    /// <summary>
    /// Player's current place, counting from 1. Once the player has finished it keeps its last
    /// value, so AI numbering keeps skipping it.
    /// </summary>
    public int playerRanking { get; private set; }

    List<RankingAI> rankingsPlaying = new List<RankingAI>();
    List<RankingAI> rankingsFinished = new List<RankingAI>();
    List<RankingAI> rankingsDied = new List<RankingAI>();
    /// <summary>
    /// Last place seen for the player. It starts at 0, so the first computed place never counts as
    /// an improvement and never plays the bump.
    /// </summary>
    int previousPosition = 0;
    bool displayRanks = true;
    /// <summary>
    /// Handle to the running bump animation, so a new improvement restarts it instead of stacking a
    /// second copy.
    /// </summary>
    Coroutine bumpUp;

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Wraps each AI in AI.members once; ResetRanks reuses these wrappers rather than building new
    /// ones.
    /// </summary>
    void Start () {
        foreach (AI item in AI.members) {
            rankingsPlaying.Add(new RankingAI(item));
        }
	}

    void Update () {
        UpdateRankings();
    }

    public void DisableRankDisplays() {
        displayRanks = false;
        foreach (RankingAI item in rankingsPlaying) item.DisableRankIcons();
        foreach (RankingAI item in rankingsFinished) item.DisableRankIcons();
        foreach (RankingAI item in rankingsDied) item.DisableRankIcons();
    }

    public string GetPlayerRankingString() {
        return "第" + playerRanking + GetPositionLetters(playerRanking);
    }

    void UpdateRankings() {
        // Finished AIs leave the playing list for good and are appended to the finished list in
        // the order they are found.
        if (rankingsPlaying.Count > 0) {
            List<RankingAI> finished = rankingsPlaying.Where(x => x.ai.HasFinished).ToList();
            foreach (RankingAI item in finished) {
                finished = finished.OrderByDescending(o => o.ai.transform.position.z).ToList();
                rankingsPlaying.Remove(item);
                rankingsFinished.Add(item);
            }
        }

        if (rankingsPlaying.Count > 0) {
            bool bsort = false;
            // An AI that can no longer trigger counts as out. The out list is re-sorted by z only
            // when someone was added, so it stays furthest-first.
            List<RankingAI> died = rankingsPlaying.Where(x => !x.ai.CanTrigger).ToList();
            foreach (RankingAI item in died) {
                bsort = true;
                rankingsPlaying.Remove(item);
                rankingsDied.Add(item);
            }
            if (bsort) {
                rankingsDied = rankingsDied.OrderByDescending(o => o.ai.transform.position.z).ToList();
            }
        }

        // Sorting furthest-first lets the player counts below stop at the first racer that is not
        // ahead.
        rankingsPlaying = rankingsPlaying.OrderByDescending(o => o.ai.transform.position.z).ToList();

        if (!MainCharacter.Instance.HasFinished) {
            // Example: with 2 finished and playing z values 50, 40, 30, a player at z 45 gets 1 +
            // 2 + 1 = 4. A player who can no longer trigger is placed behind every playing AI,
            // then among the out racers by z.
            playerRanking = 1 + rankingsFinished.Count;
            if (MainCharacter.Instance.CanTrigger) {
                for (int i = 0; i < rankingsPlaying.Count; i++) {
                    if (rankingsPlaying[i].ai.transform.position.z > MainCharacter.Instance.transform.position.z) playerRanking++;
                    else break;
                }
            } else {
                playerRanking += rankingsPlaying.Count;
                for (int i = 0; i < rankingsDied.Count; i++) {
                    if (rankingsDied[i].ai.transform.position.z > MainCharacter.Instance.transform.position.z) playerRanking++;
                    else break;
                }
            }
            if (previousPosition != playerRanking) {
                if (playerRanking == 1) {
                    MainCharacter.Instance.ToggleCrown(true);
                } else if(playerRanking != 1) {
                    MainCharacter.Instance.ToggleCrown(false);
                }
                // A smaller number is a better place, so the bump plays only when the player gains
                // ground.
                if (previousPosition > playerRanking) {
                    if(bumpUp != null) StopCoroutine(bumpUp);
                    bumpUp = StartCoroutine(PlayerRank.Instance.AnimationBump());
                }
                previousPosition = playerRanking;
            }
        }

        // Places go to finished, then playing, then out racers, skipping the player's number.
        // Example: with playerRanking 2 the first AI gets 1, and the next finds 2 taken and gets
        // 3.
        int position = 0;
        for (int i = 0; i < rankingsFinished.Count; i++) {
            position = playerRanking == position + 1 ? position + 2 : position + 1;
            rankingsFinished[i].Update(position, GetPositionLetters(position));
        }
        for (int i = 0; i < rankingsPlaying.Count; i++) {
            position = playerRanking == position + 1 ? position + 2 : position + 1;
            rankingsPlaying[i].Update(position, GetPositionLetters(position));
        }
        for (int i = 0; i < rankingsDied.Count; i++) {
            position = playerRanking == position + 1 ? position + 2 : position + 1;
            rankingsDied[i].Update(position, GetPositionLetters(position));
        }
    }

    public void ResetRanks() {
        displayRanks = true;
        previousPosition = 0;
        rankingsPlaying.AddRange(rankingsFinished);
        rankingsFinished.Clear();
        rankingsPlaying.AddRange(rankingsDied);
        rankingsDied.Clear();
        foreach (RankingAI item in rankingsPlaying) item.Reset();
    }

    /// <summary>
    /// Returns the same suffix for every place.
    /// </summary>
    string GetPositionLetters(int pos) {
        switch (pos) {
            case 1: return "名";
            case 2: return "名";
            case 3: return "名";
            default: return "名";
        }
    }

    /// <summary>
    /// Pairs one AI with the Text found in its children. It caches the last place shown, so the
    /// label and crown are touched only when the place changes.
    /// </summary>
    class RankingAI {
        public Text text { get; private set; }
        public AI ai { get; private set; }
        int previousPosition = 0;
        bool rankIcons = true;

        public RankingAI(AI someAI) {
            previousPosition = 0;
            ai = someAI;
            text = someAI.GetComponentInChildren<Text>();
        }

        public void Update(int position, string letters) {
            if (previousPosition != position) {
                text.text = position + letters;
                // After DisableRankIcons the label text still updates, but the crown and label
                // visibility stay off.
                if (rankIcons) {
                    if (position == 1) {
                        ai.ToggleCrown(true);
                        text.gameObject.SetActive(false);
                    } else if (position != 1) {
                        ai.ToggleCrown(false);
                        text.gameObject.SetActive(true);
                    }
                }
                previousPosition = position;
            }
        }

        public void Reset() {
            // Zero matches no real place, which forces the next Update to redraw.
            previousPosition = 0;
            rankIcons = true;
            ai.ToggleCrown(false);
            this.text.gameObject.SetActive(false);
        }

        public void DisableRankIcons() {
            rankIcons = false;
            ai.ToggleCrown(false);
            this.text.gameObject.SetActive(false);
        }
    }
}
