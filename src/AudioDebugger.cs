/*
 * Debug input hook that polls the current keyboard each frame and raises audio events: a fresh S
 * press plays TestSFX at a random pitch, and a fresh M press plays TestMusic.
 */
using UnityEngine;
using Core.Audio;
using Core.Events;

public class AudioDebugger : MonoBehaviour
{
    public AudioClip TestSFX;
    public AudioClip TestMusic;

    void Update()
    {
        var kb = UnityEngine.InputSystem.Keyboard.current;
        // Without a keyboard device nothing is polled this frame.
        if (kb == null) return;

        // Press 'S' for Sound, 'M' for Music
        if (kb.sKey.wasPressedThisFrame)
        {
            Debug.Log("Playing SFX");

            // A uniform pitch between 0.8 and 1.2 makes repeated presses sound slightly different.
            var pitch = Random.Range(0.8f, 1.2f);

            EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(TestSFX, volumeScale: 1f, pitch: pitch));
        }

        if (kb.mKey.wasPressedThisFrame)
        {
            Debug.Log("Playing Music");
            EventBus<PlayMusicEvent>.Raise(new PlayMusicEvent(TestMusic));
        }
    }
}
