/*
 * Plays the ambient clip now and then for the local player. Start creates a non-spatial source and
 * a first wait of 20 to 60 s. Each frame, Update fades the volume toward the configured level when
 * the player is outside and alive, and toward zero otherwise.
 */
using MinecraftMoon.World;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MinecraftMoon;

/// <summary>Quelquefois, dehors, le jour, on entend une musique d'ambiance. Jamais en boucle ; elle s'efface à l'intérieur ou quand on est mort.</summary>
internal class AmbientMusic : MonoBehaviour
{
    private AudioSource src;
    private float next;

    private void Start()
    {
        src = gameObject.AddComponent<AudioSource>();
        src.spatialBlend = 0f;
        src.playOnAwake = false;
        src.volume = Plugin.MusicVolume.Value;
        next = Time.time + Random.Range(20f, 60f);
    }

    private void Update()
    {
        var p = GameNetworkManager.Instance?.localPlayerController;
        if (p == null || src == null) return;
        bool wanted = !p.isInsideFactory && !p.isPlayerDead;
        // At 0.3 per second, a full fade from the default 0.35 takes about 1.2 s.
        src.volume = Mathf.MoveTowards(src.volume, wanted ? Plugin.MusicVolume.Value : 0f, Time.deltaTime * 0.3f);
        if (src.isPlaying || Time.time < next || Plugin.MusicVolume.Value <= 0f) return;
        if (wanted && SkyController.DayFactor > 0.5f)
        {
            src.clip = Music.Ambient;
            src.Play();
        }
        // The timer resets even when nothing played, so a missed chance waits another 150 to 300
        // s.
        next = Time.time + Random.Range(150f, 300f);
    }
}
