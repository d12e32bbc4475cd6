// Each test starts a fresh engine and a fresh save in a temporary folder, plays through the example's session,
// and fails on any exception that a script threw.
using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so a save written by one test is never read by
        /// another.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "roperace-tests", Guid.NewGuid().ToString("N"));
        protected Session Game;

        /// <summary>The day's missions are set, not drawn: none of these three (10 grips, 5 cannons, 6 races) completes in a test's race.</summary>
        protected TestBase()
        {
            // The data path must be set before any save is read, or the container would load from
            // the default location.
            Host.SetPersistentDataPath(DataPath);
            // The save container is cached in a static field and would otherwise carry the
            // previous test's save into this one.
            ForgetSave();
            // Day 0 is DateTime.MinValue, day 1 the day after. Stamping today's number with three
            // fixed ids keeps the day's missions from being drawn at random.
            RestartWith(s => SetMissions(s, DayNumber(DateTime.Today), 3, 5, 10));
        }

        static void ForgetSave() => typeof(SC_SaveManager).GetField("_saveContainer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

        /// <summary>Starts the game again on the same save, as a new process would.</summary>
        protected void Restart()
        {
            ForgetSave();
            // A session reads the save from disk only because ForgetSave has just cleared the
            // cache.
            Game = new Session(DataPath, _ => { });
            // One second lets the start screen come up before a test clicks anything.
            Game.Wait(1f);
        }

        /// <summary>Writes the save as a test sets it, then restarts on it.</summary>
        protected void RestartWith(Action<SC_SaveManager.SaveContainer> change)
        {
            // Save reloads the container from disk here, so the change applies to the save the
            // game will start on.
            change(Save);
            SC_SaveManager.Save();
            Restart();
        }

        /// <summary>The day's three missions as the game keeps them once drawn, none started.</summary>
        protected static void SetMissions(SC_SaveManager.SaveContainer s, int day, params int[] ids)
        {
            s.missionsProgression.i_DayOfLastMissionStart = day;
            // ids needs at least three entries. Each mission is a fresh MissionSave, so none
            // carries progress.
            for (int i = 0; i < 3; i++) s.missionsProgression.missionsArray[i] = new SC_SaveManager.MissionSave { i_missionID = ids[i] };
        }

        /// <summary>A date as the missions keep it: days since DateTime.MinValue.</summary>
        protected static int DayNumber(DateTime date) => (date - DateTime.MinValue).Days;

        protected static SC_SaveManager.SaveContainer Save => SC_SaveManager.saveContainer;
        protected static MainCharacter Player => MainCharacter.Instance;
        protected static float EndZ => EndLevel.Instance.transform.position.z;

        protected static string Mode() =>
            ((Delegate)typeof(MainCharacter).GetField("DoAction", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Player)).Method.Name.Replace("DoAction", "");

        protected bool WaitFor(Func<bool> condition, float seconds = 30f)
        {
            // This assumes 60 frames a second, so the default 30 seconds is 1800 frames. The
            // condition is checked once more after the last frame.
            for (int i = 0; i < seconds * 60; i++)
            {
                if (condition()) return true;
                Game.Frame();
            }
            return condition();
        }

        /// <summary>Play, then the tutorial's tap once the first jump has paused the game.</summary>
        protected void StartRace()
        {
            Assert.True(Game.Click("PlayButton"));
            // Pressing before the tutorial has paused the game would not count as the tutorial's
            // tap.
            Assert.True(WaitFor(() => UIManager.Instance.TutorialRunning, 5));
            Game.Press();
            Game.Release();
        }

        protected static void Teleport(Vector3 position)
        {
            Player.transform.position = position;
            Player.IgnoreRaycast();
        }

        /// <summary>Flies the player through the end and waits for the landing.</summary>
        protected void ReachEnd()
        {
            // The player starts 30 up and 3 short of the end. It lands within 40 seconds, or the
            // test fails.
            Teleport(new Vector3(0, 30, EndZ - 3));
            Assert.True(WaitFor(() => Mode() == "GroundEnd", 40));
        }

        /// <summary>From the landing: the missions screen, the end screen, and its collect button.</summary>
        protected void Collect()
        {
            // Clicking is retried every frame, since each button is only clickable once its screen
            // is up.
            Assert.True(WaitFor(() => Game.Click("MissionsNextButton"), 10));
            Assert.True(WaitFor(() => Game.Click("CollectButton"), 10));
        }

        public void Dispose()
        {
            // Exceptions are copied before the reset. The assert comes last, so the folder is
            // deleted even when it fails.
            var exceptions = Host.Exceptions.ToArray();
            Host.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            Assert.Empty(exceptions);
        }
    }
}
