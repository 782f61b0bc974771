using System.Media;

namespace NotificationHandler
{
    /// <summary>
    /// What a notification balloon shows, and the token that opens its message in the page.
    /// </summary>
    public class NotifyData
    {
        public string superToken { get; set; }
        public string message { get; set; }
    }

    public static class NotificationHandler
    {
        private static SoundPlayer player;

        /// <summary>
        /// Plays a notification's sound from a file path or an address, stopping any sound before it.
        /// </summary>
        public static void PlaySound(string sound)
        {
            StopSoundIfAny();
            player = new SoundPlayer(sound);
            player.Play();
        }

        public static void StopSoundIfAny()
        {
            if (player != null)
            {
                player.Stop();
                player = null;
            }
        }
    }
}
