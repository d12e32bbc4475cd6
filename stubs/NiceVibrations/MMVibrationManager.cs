// Stand-in for the NiceVibrations SDK: haptics are recorded, nothing vibrates.
using System.Collections.Generic;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact }

    public static class MMVibrationManager
    {
        /// <summary>The haptics asked for, in order.</summary>
        public static readonly List<HapticTypes> Played = new List<HapticTypes>();

        /// <summary>
        /// defaultToRegularVibrate is ignored.
        /// </summary>
        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false) => Played.Add(type);
    }
}
