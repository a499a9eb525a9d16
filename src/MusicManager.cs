/*
 * The wanted theme (currentMusic) is kept apart from the one playing (playingMusic), and Fabric
 * events keep them in line. resumeCurrentMusic is the one place that starts music, and it stops
 * music unless the manager is initialized, enabled and not paused. The switches are stored in
 * PlayerPrefs and read by init. Before init nothing plays, but a theme asked for earlier is
 * remembered and starts then.
 */
using UnityEngine;

// Background music and the sound switch.
public class MusicManager : MonoBehaviour
{
	public enum LetterMusicType
	{
		Postcard,
		DogLetter
	}

	/// <summary>
	/// Each Awake overwrites this, so the last MusicManager to wake is the one used.
	/// </summary>
	public static MusicManager Instance = null;

	public string MenuTheme = "Music/Menu";
	public string LevelTheme = "Music/Level";
	public string BossTheme = "Music/Boss";
	public string PostcardTheme = "Music/Letter/Postcard";
	public string DogLetterTheme = "Music/Letter/Dog";
	public string SoundsGroup = "SFX";

	private const string MUSIC_KEY = "MUSIC_ENABLED";
	private const string SOUNDS_KEY = "SOUNDS_ENABLED";

	private static Notify notify = null;
	private bool initialized = false;
	private bool musicEnabled = true;
	private bool soundsEnabled = true;
	private bool musicPaused = false;
	/// <summary>
	/// Empty means no theme, either wanted or playing.
	/// </summary>
	private string currentMusic = string.Empty;
	private string playingMusic = string.Empty;

	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		Instance = this;
	}

	public void init()
	{
		// A stored 1 means on, and an absent key also gives on; any other stored value means off.
		musicEnabled = PlayerPrefs.GetInt(MUSIC_KEY, 1) == 1;
		soundsEnabled = PlayerPrefs.GetInt(SOUNDS_KEY, 1) == 1;
		initialized = true;
		applySounds();
		resumeCurrentMusic();
	}

	public bool isInitialized()
	{
		return initialized;
	}

	public bool MusicEnabled
	{
		get { return musicEnabled; }
		set
		{
			musicEnabled = value;
			PlayerPrefs.SetInt(MUSIC_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			resumeCurrentMusic();
		}
	}

	public bool SoundsEnabled
	{
		get { return soundsEnabled; }
		set
		{
			soundsEnabled = value;
			PlayerPrefs.SetInt(SOUNDS_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			applySounds();
		}
	}

	public void goMenuTheme()
	{
		playTheme(MenuTheme);
	}

	public void goLevelMusic(bool isBoss)
	{
		playTheme(isBoss ? BossTheme : LevelTheme);
	}

	public void goLetterMusic(LetterMusicType letterType)
	{
		playTheme(letterType == LetterMusicType.DogLetter ? DogLetterTheme : PostcardTheme);
	}

	public void setMusicPaused(bool paused)
	{
		musicPaused = paused;
		if (paused)
		{
			stopMusic();
		}
	}

	// Plays the wanted theme if music may play now, and stops it otherwise.
	public void resumeCurrentMusic()
	{
		if (!initialized || !musicEnabled || musicPaused)
		{
			stopMusic();
			return;
		}
		// A theme already playing is not restarted; calling goMenuTheme twice keeps the same music
		// going.
		if (playingMusic != currentMusic)
		{
			stopMusic();
			if (currentMusic != string.Empty)
			{
				post(currentMusic, Fabric.EventAction.PlaySound, null);
				playingMusic = currentMusic;
			}
		}
	}

	public void OnApplicationPause(bool paused)
	{
		setMusicPaused(paused);
		if (!paused)
		{
			// After an unpause, musicPaused is already false, so this restarts the wanted theme.
			resumeCurrentMusic();
		}
	}

	private void playTheme(string theme)
	{
		notify.Info("music " + theme);
		currentMusic = theme;
		resumeCurrentMusic();
	}

	private void stopMusic()
	{
		if (playingMusic != string.Empty)
		{
			post(playingMusic, Fabric.EventAction.StopSound, null);
			playingMusic = string.Empty;
		}
	}

	private void applySounds()
	{
		// The whole sound-effect group is set to volume 1 or 0.
		post(SoundsGroup, Fabric.EventAction.SetVolume, soundsEnabled ? 1f : 0f);
	}

	private void post(string eventName, Fabric.EventAction action, object parameter)
	{
		// Without a Fabric EventManager, events are dropped, but stopMusic still clears
		// playingMusic.
		if (Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent(eventName, action, parameter);
		}
	}
}
