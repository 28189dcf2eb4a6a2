using UnityEngine;

namespace Core.Audio
{
    /// <summary>
    /// Background music for AudioManager; it loops until another clip is raised.
    /// </summary>
    public struct PlayMusicEvent
    {
        public AudioClip Clip { get; }

        public PlayMusicEvent(AudioClip clip)
        {
            Clip = clip;
        }
    }
}
