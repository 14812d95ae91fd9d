/*
 * Plays the game's sound: pooled one-shot effects, a slow-motion cue, and world music that
 * crossfades between the child sources of a music container. LoadMusic and LoadLastWMusic pick a
 * random track number for a world. They fetch the clip either from Resources by a zero-padded path
 * or from the Musics arrays filled by LoadAllMusics, then hand it to a quiet child source.
 * LoadLastWMusic only assigns the clip, so PlayLoadedMusic has to follow to start it. Update eases
 * the mixer's "Picth" parameter by time scale and drives a decaying beat value.
 */
using System.Collections.Generic;
using UnityEngine;
using SymeNex;
using DG.Tweening;
using UnityEngine.Audio;

/// <summary>
/// Because of this attribute, Start and Update also run in edit mode, not only in Play mode.
/// </summary>
[ExecuteInEditMode]
public class AudioManager : Singleton<AudioManager>
{
    #region SFX
    [SerializeField]
    private AudioMixer mixer;
    [SerializeField]
    private GameObject AudioSourcePrefab;
    [SerializeField]
    private List<AudioSource> SFXPool;
    [SerializeField]
    private Transform MusicContainer;
    [SerializeField]
    private Transform SFXContainer;
    public AudioClip Button;
    public AudioClip RebondNormal;
    public AudioClip RebondBallContainer;
    public AudioClip BallExplosion;
    public AudioClip ExitPasFinie;
    public AudioClip ExitCompleteEnter;
    public AudioClip ExitCompleteExplode;
    public AudioClip PortalIn;
    public AudioClip InSlowMo;
    public AudioClip OutSlowMo;

    [SerializeField]
    private AudioSource SlowMo;
    private float outPitch;
    /// <summary>
    /// Countdown for ChangeMusic. Starting at 2, calls one and two decrement it, and call three
    /// loads a new track and resets it, so every third call changes music.
    /// </summary>
    private int musicNumber = 2;
    [SerializeField]
    private string[] MusicFolders; 
    [SerializeField]
    private int[] MusicFoldersLenght; 
    [SerializeField]
    private string[] HardcoreMusicFolders; 
    [SerializeField]
    private int[] HardcoreMusicFoldersLenght; 
    [SerializeField]
    private AudioArray[] Musics;
    /// <summary>
    /// Track number chosen last, 1-based. The next pick is compared against it to avoid an
    /// immediate repeat.
    /// </summary>
    private int lastMusicIndex;
    private int worldIndex;

    

    internal float value;
    [SerializeField]
    private float lerpTime;
    private AudioSource activeSource;
    [SerializeField]
    private float defaultTime;
    private float beatTimer;

    /// <summary>
    /// The pulse decays every frame, but new pulses come from this timer only while activeSource is
    /// null: every defaultTime seconds, value jumps back to 1. With lerpTime 5 at 60 fps, each
    /// frame keeps about 92% of value (1 - 5/60).
    /// </summary>
    void CheckBeat()
    {
        value = Mathf.Lerp(value, 0, Time.deltaTime*lerpTime);
        if (activeSource == null)
        {
            if (beatTimer <= 0f)
            {
                value = 1f;
                beatTimer = defaultTime;
            }
            else
            {
                beatTimer -= Time.deltaTime;
            }
        }
    }

    private void Start()
    {
        for (int i = 0; i < 3; i++)
        {
            string s = (MusicFolders[i] + "/" + (lastMusicIndex > 9 ? string.Empty : "0") + lastMusicIndex);
            AudioClip _audio = Resources.Load(s, typeof(AudioClip)) as AudioClip;
        }
    }

    void Update()
    {
        // Any time scale other than 1, including 0, pulls the parameter quickly toward 0.33 (rate
        // 15). Normal time eases it back to 1 more slowly (rate 3). The value is read back each
        // frame, so the lerp continues from the mixer's current state.
        if (Time.timeScale != 1)
        {
            mixer.GetFloat("Picth", out outPitch);
            mixer.SetFloat("Picth", Mathf.Lerp(outPitch, 0.33f, 15 * Time.deltaTime));
        }
        else
        {
            mixer.GetFloat("Picth", out outPitch);
            mixer.SetFloat("Picth", Mathf.Lerp(outPitch, 1, 3 * Time.deltaTime));
        }

        CheckBeat();
    }

    /// <summary>
    /// Plays nothing when the SFX container is inactive or the saved settings turn effects off.
    /// </summary>
    public void AddSFX(AudioClip _audio, bool _pitchModif = false, float pitch = 0)
    {
        if (SFXContainer.gameObject.activeSelf && Singleton<SaveManager>.Instance.useSFX)
        {
            AddSourceAndPlay(_audio, SFXContainer, _pitchModif, pitch);
        }
    }

    public void PlaySlowMo(bool _in)
    {
        // Stopping first restarts the cue even when the same clip is already playing.
        SlowMo.Stop();
        if(_in)
        {
            SlowMo.clip = InSlowMo;
        }
        else
        {
            SlowMo.clip = OutSlowMo;
        }
        SlowMo.Play();
    }

    public void OnUseMusic(bool b)
    {
        // Toggling the container's GameObject switches all music children at once.
        MusicContainer.gameObject.SetActive(b);
    }

    /// <summary>
    /// Crossfades to a new random track of a world. Sources louder than 0.1 fade out over _fadeTime
    /// and release their clip through RemoveClip. The first source at 0.1 or below takes the new
    /// clip and starts at the outgoing track's playback position. From the menu, a request for the
    /// world already set is ignored.
    /// </summary>
    public void LoadMusic(bool _fromMenu, int _worldIndex, float _delay = 0, float _fadeTime = .1f, bool loadFromResources = false)
    {
        int lastMusicIndexTemp = lastMusicIndex;
        if (_fromMenu && worldIndex == _worldIndex)
        {
            return;
        }
        worldIndex = _worldIndex;
        // Keeps drawing until the index differs from the previous one, so the same track never
        // plays twice in a row. If the range can only yield one value, that value is kept.
        while(lastMusicIndexTemp == lastMusicIndex)
        {
            // Integer Random.Range excludes its upper bound. With a count of 5, the preloaded path
            // picks 1 to 4 and the Resources path picks 1 to 5.
            lastMusicIndex = UnityEngine.Random.Range(1, MusicFoldersLenght[_worldIndex] + (loadFromResources ? 1 : 0));
            if (MusicFoldersLenght[_worldIndex] + (loadFromResources ? 1 : 0) <= 2)
            {
                break;
            }
        }
        // Numbers below 10 get a leading zero, so track 7 becomes "Folder/07" and track 12 becomes
        // "Folder/12".
        string s = (MusicFolders[_worldIndex] + "/" + (lastMusicIndex > 9 ? string.Empty : "0") + lastMusicIndex);
        // Resources loads by path at call time; otherwise the 1-based number becomes the 0-based
        // slot filled by LoadAllMusics.
        AudioClip _audio = loadFromResources? Resources.Load(s, typeof(AudioClip)) as AudioClip : Musics[_worldIndex].sources[lastMusicIndex - 1];
        if(!_audio)
        {
            Debug.LogError("Clip " + s + "  index " + lastMusicIndex + " was not loaded");
            // The same lookup is repeated once after logging. If it still gives null, the check
            // after assignment logs "CLIP IS NULL".
            _audio = loadFromResources ? Resources.Load(s, typeof(AudioClip)) as AudioClip : Musics[_worldIndex].sources[lastMusicIndex - 1];
        }
        // Holds the position of the last loud source found, so the new track continues from there
        // instead of starting at 0.
        float time = 0;
        for (int i = 0; i < MusicContainer.childCount; i++)
        {
            // A fade only starts changing volume on later frames. A source told to fade out here
            // still reads above 0.1 in the next loop, so it is not reused in this call.
            if(MusicContainer.GetChild(i).GetComponent<AudioSource>().volume > 0.1f)
            {
                time = MusicContainer.GetChild(i).GetComponent<AudioSource>().time;
                // DOKill cancels any fade-in still running on this source so it does not compete
                // with the fade-out.
                MusicContainer.GetChild(i).GetComponent<AudioSource>().DOKill();
                MusicContainer.GetChild(i).GetComponent<AudioSource>().DOFade(0, _fadeTime).OnComplete(RemoveClip);
            }
        }
        for (int i = 0; i < MusicContainer.childCount; i++)
        {
            if (MusicContainer.GetChild(i).GetComponent<AudioSource>().volume <= 0.1f)
            {
                MusicContainer.GetChild(i).GetComponent<AudioSource>().DOKill();
                MusicContainer.GetChild(i).GetComponent<AudioSource>().clip = _audio;
                // If the carried time is past the new clip's end it is halved until it fits; a 200 s
                // position against a 150 s clip becomes 100 s, against a 40 s clip 25 s.
                while(_audio != null && time > _audio.length)
                {
                    time /= 2;
                }
                MusicContainer.GetChild(i).GetComponent<AudioSource>().time = time;
                MusicContainer.GetChild(i).GetComponent<AudioSource>().PlayDelayed(_delay);
                MusicContainer.GetChild(i).GetComponent<AudioSource>().DOFade(1, _fadeTime);
                activeSource = MusicContainer.GetChild(i).GetComponent<AudioSource>();
                // Setting activeSource to a non-null value also stops CheckBeat's timer pulses.
                Singleton<BeatDetection>.Instance.AssignAudio(activeSource);
                Debug.Log(MusicContainer.GetChild(i).GetComponent<AudioSource>().clip + " = " + i);
                if (MusicContainer.GetChild(i).GetComponent<AudioSource>().clip == null)
                {
                    Debug.LogError("CLIP IS NULL" + s + "  index " + lastMusicIndex);
                }
                // Only one source takes the track. If none is at or below 0.1, nothing new plays,
                // but the loud ones still fade out.
                break;
            }
        }
    }

    /// <summary>
    /// Picks and assigns a track like LoadMusic, but without the menu check, fades or carried
    /// position, and without starting playback. PlayLoadedMusic relies on the activeSource set
    /// here.
    /// </summary>
    public void LoadLastWMusic(int _worldIndex, bool loadFromResources = false)
    {
        int lastMusicIndexTemp = lastMusicIndex;
        worldIndex = _worldIndex;
        while (lastMusicIndexTemp == lastMusicIndex)
        {
            lastMusicIndex = UnityEngine.Random.Range(1, MusicFoldersLenght[_worldIndex] + (loadFromResources ? 1 : 0));
            if (MusicFoldersLenght[_worldIndex] + (loadFromResources ? 1 : 0) <= 2)
            {
                break;
            }
        }
        string s = (MusicFolders[_worldIndex] + "/" + (lastMusicIndex > 9 ? string.Empty : "0") + lastMusicIndex);
        AudioClip _audio = loadFromResources ? Resources.Load(s, typeof(AudioClip)) as AudioClip : Musics[_worldIndex].sources[lastMusicIndex - 1];
        if (!_audio)
        {
            Debug.LogError("Clip " + s + "  index " + lastMusicIndex + " was not loaded");
            _audio = loadFromResources ? Resources.Load(s, typeof(AudioClip)) as AudioClip : Musics[_worldIndex].sources[lastMusicIndex - 1];
        }
        for (int i = 0; i < MusicContainer.childCount; i++)
        {
            if (MusicContainer.GetChild(i).GetComponent<AudioSource>().volume <= 0.1f)
            {
                MusicContainer.GetChild(i).GetComponent<AudioSource>().DOKill();
                MusicContainer.GetChild(i).GetComponent<AudioSource>().clip = _audio;
                activeSource = MusicContainer.GetChild(i).GetComponent<AudioSource>();
                if (MusicContainer.GetChild(i).GetComponent<AudioSource>().clip == null)
                {
                    Debug.LogError("CLIP IS NULL" + s + "  index " + lastMusicIndex);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Plays activeSource and fades it to full volume over _fadeTime.
    /// </summary>
    public void PlayLoadedMusic(float _fadeTime)
    {
        activeSource.Play();
        activeSource.DOFade(1, _fadeTime);
        Singleton<BeatDetection>.Instance.AssignAudio(activeSource);
    }

    /// <summary>
    /// Scans indices from 1 up to the folder length and keeps only clips that exist, so
    /// gaps shift later clips to lower array slots.
    /// </summary>
    public void LoadAllMusics()
    {
        // Fills only worlds 0 to 2, so MusicFolders, MusicFoldersLenght and Musics need at least
        // three entries. With a count of 4 and file 03 absent, sources holds 01, 02 and 04 in
        // slots 0 to 2.
        for (int i = 0; i < 3; i++)
        {
            List<AudioClip> list = new List<AudioClip>();
            for (int j = 1; j <= MusicFoldersLenght[i]; j++)
            {
                string s = (MusicFolders[i] + "/" + (j > 9 ? string.Empty : "0") + j);
                AudioClip _audio = Resources.Load(s, typeof(AudioClip)) as AudioClip;
                if (_audio != null)
                {
                    list.Add(_audio);
                }
            }
            Musics[i].sources = list.ToArray();
        }
    }

    public void ChangeMusic()
    {
        if(musicNumber <= 0)
        {
            // Passing _fromMenu as false makes the same world reload with a different track.
            LoadMusic(false, worldIndex, 0, .1f);
            musicNumber = 2;
        }
        else
        {
            musicNumber--;
        }
    }

    /// <summary>
    /// Runs when any fade-out completes. It clears the clip on every source at 0.01 or lower, not
    /// only the one that finished.
    /// </summary>
    void RemoveClip()
    {
        for (int i = 0; i < MusicContainer.childCount; i++)
        {
            if (MusicContainer.GetChild(i).GetComponent<AudioSource>().volume <= 0.01f)
            {
                MusicContainer.GetChild(i).GetComponent<AudioSource>().clip = null;
            }
        }
    }

    /// <summary>
    /// Chooses a pooled source in this order: an idle source already holding the clip, then one
    /// with no clip, then any idle one. Only after that does it create a new instance from the
    /// prefab. Each loop keeps the last match it finds, not the first.
    /// </summary>
    void AddSourceAndPlay(AudioClip _clip, Transform _parent, bool _pitchModif, float pitch = 0)
    {
        GameObject _go = null;
        foreach (AudioSource item in SFXPool)
        {
            if (item.clip == _clip && !item.isPlaying)
            {
                _go = item.gameObject;
            }
        }
        if (_go == null)
        {
            foreach (AudioSource item in SFXPool)
            {
                if (item.clip == null)
                {
                    _go = item.gameObject;
                }
            }
        }
        if (_go == null)
        {
            foreach (AudioSource item in SFXPool)
            {
                if (!item.isPlaying)
                {
                    _go = item.gameObject;
                }
            }
        }
        if (_go == null)
        {
            _go = Instantiate(AudioSourcePrefab);
            _go.GetComponent<AudioSource>().playOnAwake = false;
            // _parent only places newly created sources; reused ones stay where they are.
            _go.transform.parent = _parent;
            _go.transform.localPosition = Vector3.zero;
            _go.name = AudioSourcePrefab.name;
            SFXPool.Add(_go.GetComponent<AudioSource>());
        }
        _go.GetComponent<AudioSource>().clip = _clip;
        // Integer range -20 to 19 gives a priority between 44 and 83, so simultaneous effects do
        // not all tie.
        _go.GetComponent<AudioSource>().priority = 64 + UnityEngine.Random.Range(-20, 20);
        // Reset on every play, because a reused source may still carry an earlier pitch.
        _go.GetComponent<AudioSource>().pitch = 1f;
        if (_pitchModif)
        {
            if(pitch == 0)
            {
                // The float range is inclusive, giving a pitch between 0.9 and 1.1. A nonzero
                // pitch argument replaces this.
                _go.GetComponent<AudioSource>().pitch += UnityEngine.Random.Range(-0.1f, 0.1f);
            }
            else
            {
                _go.GetComponent<AudioSource>().pitch = pitch;
            }
        }
        _go.GetComponent<AudioSource>().Play();
    }
    #endregion
}
