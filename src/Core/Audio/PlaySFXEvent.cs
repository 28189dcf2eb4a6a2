using UnityEngine;

namespace Core.Audio
{
    /// <summary>
    /// A one-shot sound for AudioManager. Position is where it happened (null: nowhere in
    /// particular); the game is 2D, so every sound is played flat.
    /// </summary>
    public struct PlaySFXEvent
    {
        public AudioClip Clip { get; }
        public Vector3? Position { get; }
        public float VolumeScale { get; }
        public float Pitch { get; }

        public PlaySFXEvent(AudioClip clip, Vector3? position = null, float volumeScale = 1f, float pitch = 1f)
        {
            Clip = clip;
            Position = position;
            VolumeScale = volumeScale;
            Pitch = pitch;
        }
    }
}
