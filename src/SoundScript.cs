using UnityEngine;

/// <summary>
/// Plays the game's clips (0 move, 1 start, 2 click, 3 take over). The toggle and the volumes
/// (whole numbers 0-100) are kept in PlayerPrefs, so they outlive scene loads and restarts.
/// </summary>
public class SoundScript : MonoBehaviour {

    public static SoundScript Instance;

    public AudioClip[] Clips = new AudioClip[4];

    public bool SoundToggle
    {
        get { return PlayerPrefs.GetInt("SoundToggle", 1) == 1; }
        set { PlayerPrefs.SetInt("SoundToggle", value ? 1 : 0); }
    }

    public int Master
    {
        get { return PlayerPrefs.GetInt("Master", 100); }
        set { PlayerPrefs.SetInt("Master", value); }
    }

    public int SFX
    {
        get { return PlayerPrefs.GetInt("SFX", 100); }
        set { PlayerPrefs.SetInt("SFX", value); }
    }

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Play(int index)
    {
        if (SoundToggle)
            GetComponent<AudioSource>().PlayOneShot(Clips[index], (Master / 100f) * (SFX / 100f));
    }

    public void DefaultSound()
    {
        SoundToggle = true;
        Master = 100;
        SFX = 100;
    }
}
