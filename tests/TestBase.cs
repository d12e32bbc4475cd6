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
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "roperace-tests", Guid.NewGuid().ToString("N"));
        protected Session Game;

        protected TestBase()
        {
            ClearSave();
            Game = new Session(DataPath, _ => { });
            Game.Wait(1f);
        }

        /// <summary>Quits and starts again on the same save, as a new process would.</summary>
        protected void Restart()
        {
            ClearSave();
            Game = new Session(DataPath, _ => { });
            Game.Wait(1f);
        }

        static void ClearSave() =>
            typeof(SC_SaveManager).GetField("_saveContainer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

        protected static SC_SaveManager.SaveContainer Save => SC_SaveManager.saveContainer;

        public void Dispose()
        {
            var exceptions = Host.Exceptions.ToArray();
            Host.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            Assert.Empty(exceptions);
        }
    }
}
