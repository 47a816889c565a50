using System;
using System.Media;
using Util;

namespace BribeRen.Audio
{
    /// <summary>Plays the maintenance sounds the server announces.</summary>
    public static class MaintenanceSound
    {
        /// <summary>Plays the wave file at the given path or URL and returns when it has been played.</summary>
        public static void Play(string soundPath)
        {
            try
            {
                using (var player = new SoundPlayer(soundPath))
                {
                    player.PlaySync();
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(exception);
            }
        }
    }
}
