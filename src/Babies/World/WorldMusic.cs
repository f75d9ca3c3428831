/*
 * Mixes a fixed set of looping music tracks by setting each track's volume every frame. The
 * targets come from override settings or from the music regions the world camera is inside. One
 * instance is found or created from a resource on demand and kept across scene loads, and regions
 * register themselves through Add and Remove. Start creates a looping AudioSource per mapped track
 * at zero volume. Update builds a target per track: Play settings take the loudest region and
 * Attenuate settings the strongest reduction. UpdateVolume then moves each source halfway toward
 * its target per frame.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Babies.World
{
    public class WorldMusic : MonoBehaviour
    {
        [System.Serializable]
        public enum MusicTrackId
        {
            Main,
            Outdoor,
            Dance
        }

        [System.Serializable]
        public enum MusicSettingOperation
        {
            Play,
            Attenuate,
        }

        [System.Serializable]
        public class MusicTrackSetting
        {
            public MusicTrackId TrackId;
            public MusicSettingOperation Operation;
            [Range(0f, 1f)]
            public float Volume;

            public MusicTrackSetting(MusicTrackId trackId, float volume)
            {
                TrackId = trackId;
                Volume = volume;
            }
        }

        [System.Serializable]
        public class MusicTrackMapping
        {
            public MusicTrackId TrackId;
            public AudioClip AudioClip;
        }

        [SerializeField]
        protected List<MusicTrackMapping> m_MusicTracks;

        protected static WorldMusic s_Current;

        protected Dictionary<MusicTrackId, MusicTrackSetting> OverrideSettings { get; set; }
        protected Dictionary<MusicTrackId, AudioSource> AudioSources { get; set; }
        protected List<MusicTrackMapping> MusicTracks { get { return m_MusicTracks; } }
        protected static bool IsQuitting { get; set; }
        protected HashSet<WorldMusicRegion> AllRegions { get; set; }

        protected Transform WorldCameraTransform
        {
            get
            {
                if (WorldSceneController.Current && WorldSceneController.Current.CameraController)
                {
                    return WorldSceneController.Current.CameraController.Transform;
                }
                else
                {
                    return null;
                }
            }
        }

        public static WorldMusic Current
        {
            get
            {
                // Outside play mode this returns null. During shutdown it returns only the cached
                // instance, so no object is searched for or created then.
                if (!Application.isPlaying)
                {
                    return null;
                }

                if (IsQuitting)
                {
                    return s_Current;
                }


                if (s_Current == null)
                {
                    s_Current = FindObjectOfType<WorldMusic>();

                    if (s_Current == null)
                    {
                        // Needs a prefab at the Resources path "World/Music" that carries a
                        // WorldMusic component. The created object survives scene loads.
                        var go = Instantiate(Resources.Load<GameObject>("World/Music"));
                        go.name = "Music";

                        DontDestroyOnLoad(go);
                        s_Current = go.GetComponent<WorldMusic>();
                    }
                }
                return s_Current;
            }
        }

        public void Add(WorldMusicRegion musicRegion)
        {
            AllRegions.Add(musicRegion);
        }

        public void Remove(WorldMusicRegion musicRegion)
        {
            AllRegions.Remove(musicRegion);
        }

        public void SetOverrideSettings(List<MusicTrackSetting> settings)
        {
            ClearOverrideSettings();
            foreach (var setting in settings)
            {
                // The first setting for each track wins, and later entries with the same TrackId
                // are ignored. The setting objects themselves are stored, not copies.
                if (!OverrideSettings.ContainsKey(setting.TrackId))
                {
                    OverrideSettings.Add(setting.TrackId, setting);
                }
            }
        }

        public void ClearOverrideSettings()
        {
            OverrideSettings.Clear();
        }

        protected virtual void Awake()
        {
            AllRegions = new HashSet<WorldMusicRegion>();
            AudioSources = new Dictionary<MusicTrackId, AudioSource>();
            OverrideSettings = new Dictionary<MusicTrackId, MusicTrackSetting>();
        }

        protected virtual void Start()
        {
            foreach (var musicTrack in MusicTracks)
            {
                // If two mappings share a TrackId, only the first one's clip gets a source.
                if (!AudioSources.ContainsKey(musicTrack.TrackId))
                {
                    var go = new GameObject("Audio Source - " + musicTrack.TrackId);
                    go.transform.parent = this.transform;

                    var src = go.AddComponent<AudioSource>();
                    src.clip = musicTrack.AudioClip;
                    // All sources start playing silently here. Tracks are brought in and out only
                    // by changing volume, never by starting or stopping playback.
                    src.volume = 0;
                    src.loop = true;
                    src.Play();
                    AudioSources.Add(musicTrack.TrackId, src);
                }
            }

            SagoDebug.DevUI.AddDebugOnGUI("Music", this, DebugOnGUI);
        }

        protected virtual void Update()
        {
            Dictionary<MusicTrackId, MusicTrackSetting> trackSettings;

            var cameraTransform = WorldCameraTransform;

            // Any override replaces region mixing completely. With no camera the overrides are
            // used even when empty, so every track gets a zero target below and fades out.
            if (cameraTransform == null || OverrideSettings.Count > 0)
            {
                trackSettings = new Dictionary<MusicTrackId, MusicTrackSetting>(OverrideSettings);
            }
            else
            {
                trackSettings = new Dictionary<MusicTrackId, MusicTrackSetting>();

                var attenuationSettings = new Dictionary<MusicTrackId, MusicTrackSetting>();
                var cameraX = cameraTransform.position.x;
                foreach (var musicRegion in AllRegions)
                {
                    // The audible span reaches half the fade distance past each edge. For example,
                    // edges at x 10 and 30 with FadeDistance 6 give xMin 7 and xMax 33.
                    var halfFadeDistance = musicRegion.FadeDistance * 0.5f;

                    var xMin = musicRegion.LeftEdge.position.x - halfFadeDistance;
                    var xMax = musicRegion.RightEdge.position.x + halfFadeDistance;

                    // A left edge lying to the right of the right edge means the region crosses
                    // the world's wrap seam. In that case the camera counts as inside when it is
                    // past xMin or before xMax.
                    var spansSeam = xMin > xMax;
                    if ((!spansSeam && cameraX > xMin && cameraX < xMax)
                        || (spansSeam && (cameraX < xMax || cameraX > xMin)))
                    {
                        foreach (var musicSetting in musicRegion.MusicSettings)
                        {
                            var fadeMultiplier = 0f;
                            if (spansSeam)
                            {
                                // InverseLerp clamps, so near one end the other term is 0 and the
                                // max picks the ramp for the end the camera is near.
                                fadeMultiplier = Mathf.Max(Mathf.InverseLerp(xMin, xMin + musicRegion.FadeDistance, cameraX), 1f - Mathf.InverseLerp(xMax - musicRegion.FadeDistance, xMax, cameraX));
                            }
                            else
                            {
                                // This is a linear ramp within FadeDistance of each end. With xMin
                                // 7 and FadeDistance 6, a camera at x 10 gives InverseLerp(7, 13,
                                // 10) = 0.5.
                                if (cameraX < xMin + musicRegion.FadeDistance)
                                {
                                    fadeMultiplier = Mathf.InverseLerp(xMin, xMin + musicRegion.FadeDistance, cameraX);
                                }
                                else if (cameraX > xMax - musicRegion.FadeDistance)
                                {
                                    fadeMultiplier = 1f - Mathf.InverseLerp(xMax - musicRegion.FadeDistance, xMax, cameraX);
                                }
                                else
                                {
                                    fadeMultiplier = 1f;
                                }
                            }

                            // Sine shaping bends the ramp so it rises quickly at first. For
                            // example, 0.5 becomes sin(π/4), about 0.71.
                            fadeMultiplier = Mathf.Clamp01(Mathf.Sin(fadeMultiplier * 0.5f * Mathf.PI));

                            if (musicSetting.Operation == MusicSettingOperation.Play)
                            {
                                var volume = musicSetting.Volume * fadeMultiplier;
                                if (trackSettings.ContainsKey(musicSetting.TrackId))
                                {
									var oldVolume = trackSettings[musicSetting.TrackId].Volume;
									// Overlapping regions that play the same track use the loudest
									// faded volume.
									trackSettings[musicSetting.TrackId].Volume = Mathf.Max(volume, oldVolume);
                                }
                                else
                                {
                                    trackSettings.Add(musicSetting.TrackId,
                                                      new MusicTrackSetting(musicSetting.TrackId, volume));
                                }
                            }
                            else if (musicSetting.Operation == MusicSettingOperation.Attenuate)
                            {
                                // The multiplier slides from 1 toward the setting's Volume as the
                                // fade rises. For example, Volume 0.2 at fade 0.5 gives 1 − 0.5 ×
                                // 0.8 = 0.6.
                                var volume = 1f - fadeMultiplier * (1f - musicSetting.Volume);
                                if (attenuationSettings.ContainsKey(musicSetting.TrackId))
                                {
									var oldVolume = attenuationSettings[musicSetting.TrackId].Volume;
									// Overlapping attenuations of the same track keep the lowest
									// multiplier, which is the strongest reduction.
									attenuationSettings[musicSetting.TrackId].Volume = Mathf.Min(volume, oldVolume);
                                }
                                else
                                {
                                    attenuationSettings.Add(musicSetting.TrackId,
                                                      new MusicTrackSetting(musicSetting.TrackId, volume));
                                }
                            }
                        }
                    }
                }

                foreach (var setting in trackSettings.Values)
                {
                    // Attenuation only scales tracks that some region plays. An attenuation for a
                    // track that no region plays changes nothing, since that track's target is
                    // zero anyway.
                    if (attenuationSettings.ContainsKey(setting.TrackId))
                    {
						setting.Volume *= attenuationSettings[setting.TrackId].Volume;
                    }
                }
            }

            // Ensures every enum track gets a target, so tracks left unmentioned fade out. The
            // overrides were copied above, so these zero targets never become overrides.
            foreach (MusicTrackId trackId in System.Enum.GetValues(typeof(MusicTrackId)))
            {
                if (!trackSettings.ContainsKey(trackId))
                {
                    trackSettings.Add(trackId, new MusicTrackSetting(trackId, 0f));
                }
            }

            foreach (var setting in trackSettings.Values)
            {
                // Every enum track gets a target at this point, so each source is driven every
                // frame.
                UpdateVolume(AudioSources[setting.TrackId], setting.Volume);
            }
        }

        protected virtual void OnApplicationQuit()
        {
            // The flag is static and makes Current stop searching for or creating an instance
            // during shutdown.
            IsQuitting = true;
        }

        protected virtual void DebugOnGUI()
        {
            // Draws a 200×100 box in the bottom-right corner listing each source's current volume.
            GUILayout.BeginArea(new Rect(Screen.width - 200, Screen.height - 100, 200, 100), GUI.skin.box);
            foreach (var pair in AudioSources)
            {
                GUILayout.Label(string.Format("{0}: {1:F2}", pair.Key, pair.Value.volume));
            }
            GUILayout.EndArea();
        }

        protected virtual void UpdateVolume(AudioSource src, float volume)
        {
            // Each call halves the gap to the target and snaps once the gap is under 0.01. Going
            // from 0 to 1 gives 0.5, 0.75, and so on, and the eighth call snaps to 1. The speed
            // depends on frame rate.
            if (Mathf.Abs(src.volume - volume) < 0.01f)
            {
                src.volume = volume;
            }
            else
            {
                src.volume += (volume - src.volume) * 0.5f;
            }
        }
    }
}
