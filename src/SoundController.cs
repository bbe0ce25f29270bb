/*
 * Plays music, sound effects, system sounds and voices through five child AudioSources, each
 * routed to a MixerGroup entry. Awake reads the sounddef table into the static BGMPath and SEPath
 * maps, which turn an id string into a Resources path, then builds the sources and keeps the
 * object across scene loads. Static methods reach the instance through Find. Music volume is
 * always bgmVolume times a master level from saved settings, and fades step it once per
 * FixedUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundController : MonoBehaviour
{
	public AudioSource Player;

	public AudioSource SePlayer;

	public AudioSource VoicePlayer;

	public AudioSource SystemSePlayer;

	public AudioSource VideoSoundPlayer;

	private AudioClip currentPlayBgm;

	private int currentPlayBgmNum;

	public float MasterVolume = 1f;

	public float bgmVolume = 1f;

	public List<AudioMixerGroup> MixerGroup;

	private int bgmFadeMax;

	private int bgmFadeCount;

	private bool isFadeOut;

	private float bgmFade = 1f;

	private static IEnumerator VoiceAutoCoroutine;

	public static readonly Dictionary<string, string> BGMPath = new Dictionary<string, string>();

	public static readonly Dictionary<string, string> SEPath = new Dictionary<string, string>();

	private static SoundController sound = null;

	private void Awake()
	{
		Debug.Log("Sound生成");
		// A BGM or SE row needs at least four comma-separated columns: column 2 is the file under
		// sound/ and column 3 the id used as key. A repeated id makes Dictionary.Add throw.
		TextAsset textAsset = (TextAsset)Resources.Load(StrList.getScriptFolder() + "/sounddef");
		// Rows are split on CRLF only, so bare LF line ends would leave the table as one row.
		string[] lines = textAsset.text.Split(new string[1]
		{
			"\r\n"
		}, StringSplitOptions.None);
		foreach (string line in lines)
		{
			string[] columns = line.Split(',');
			if (columns.Length != 0)
			{
				if (columns[0] == "BGM")
				{
					BGMPath.Add(columns[3], "sound/" + columns[2]);
				}
				else if (columns[0] == "SE")
				{
					SEPath.Add(columns[3], "sound/" + columns[2]);
				}
			}
		}
		// Each source is a named child, which lets SoundEffect find it by the path
		// SoundController/<name>; the group argument indexes MixerGroup, so that list needs at
		// least five entries.
		Func<string, int, AudioSource> newSource = (string name, int group) =>
		{
			GameObject gameObject = new GameObject();
			gameObject.transform.parent = base.transform;
			gameObject.name = name;
			gameObject.AddComponent<AudioSource>();
			AudioSource component = gameObject.GetComponent<AudioSource>();
			component.outputAudioMixerGroup = MixerGroup[group];
			return component;
		};
		this.Player = newSource("BGMSource", 0);
		this.SePlayer = newSource("SESource", 1);
		this.VoicePlayer = newSource("VoiceSource", 2);
		this.SystemSePlayer = newSource("SystemSESource", 1);
		this.VideoSoundPlayer = newSource("VideoSoundSource", 4);
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	private void Start()
	{
		sound = null;
	}

	private void FixedUpdate()
	{
		// A nonzero bgmFadeMax means a fade is running. FadeOut(2) sets 10 ticks, so after tick 5
		// the level is 0.5; on tick 11 the count passes the maximum and the level is pinned at
		// exactly 0 or 1.
		if (this.bgmFadeMax > 0)
		{
			this.bgmFadeCount++;
			if (this.isFadeOut)
			{
				this.bgmFade = 1f - (1f * this.bgmFadeCount / this.bgmFadeMax);
			}
			else
			{
				this.bgmFade = 1f * this.bgmFadeCount / this.bgmFadeMax;
			}
			SetVolume(this.bgmFade);
			if (this.bgmFadeMax < this.bgmFadeCount)
			{
				this.bgmFadeCount = 0;
				this.bgmFadeMax = 0;
				if (this.isFadeOut)
				{
					SetVolume(0f);
				}
				else
				{
					SetVolume(1f);
				}
			}
		}
	}

	public void SoundEffect(string name, int effectGroup)
	{
		// A negative effectGroup restores the source's default group; names other than BGM, SE and
		// Voice are ignored.
		if (name == "BGM")
		{
			AudioSource component = GameObject.Find("SoundController/BGMSource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				component.outputAudioMixerGroup = MixerGroup[0];
			}
			else
			{
				component.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
		else if (name == "SE")
		{
			AudioSource component = GameObject.Find("SoundController/SESource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				component.outputAudioMixerGroup = MixerGroup[1];
			}
			else
			{
				component.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
		else if (name == "Voice")
		{
			AudioSource component = GameObject.Find("SoundController/VoiceSource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				component.outputAudioMixerGroup = MixerGroup[2];
			}
			else
			{
				component.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
	}

	public static void PlayBGM(int bgmNum)
	{
		if (!Find())
		{
			return;
		}
		// Clearing both counters cancels any running fade.
		sound.bgmFadeCount = 0;
		sound.bgmFadeMax = 0;
		// An id missing from BGMPath makes this lookup throw.
		sound.currentPlayBgm = (AudioClip)Resources.Load(BGMPath[bgmNum.ToString()]);
		if (sound.Player != null)
		{
			sound.Player.loop = true;
			SetVolume(1f);
			// Asking for the track already playing leaves it running; after StopBGM pauses it,
			// Stop and Play start it again from the beginning.
			if (bgmNum != sound.currentPlayBgmNum || !sound.Player.isPlaying)
			{
				sound.Player.Stop();
				sound.currentPlayBgmNum = bgmNum;
				sound.Player.clip = sound.currentPlayBgm;
				sound.Player.Play();
			}
		}
	}

	public static void PlayBGM(string fileName)
	{
	}

	public static void StopBGM()
	{
		if (!Find())
		{
			return;
		}
		sound.Player.Pause();
	}

	public static void FadeOut(int time)
	{
		if (!Find())
		{
			return;
		}
		// Fade length is time × 5 FixedUpdate ticks; with nothing playing, no fade starts and the
		// level returns to full.
		if (IsPlaying())
		{
			sound.isFadeOut = true;
			sound.bgmFadeMax = time * 5;
			sound.bgmFadeCount = 0;
		}
		else
		{
			SetVolume(1f);
		}
	}

	public static void FadeIn(int time)
	{
		if (!Find())
		{
			return;
		}
		if (IsPlaying())
		{
			sound.isFadeOut = false;
			sound.bgmFadeMax = time * 5;
			sound.bgmFadeCount = 0;
			SetVolume(0f);
		}
		else
		{
			SetVolume(1f);
		}
	}

	public static bool IsPlaying()
	{
		if (!Find())
		{
			return false;
		}
		return sound.Player.isPlaying;
	}

	public static void PlaySE(int num)
	{
		if (!Find())
		{
			return;
		}
		// A new effect cuts off the previous one on this shared source; system sounds use their
		// own source.
		if (sound.SePlayer != null)
		{
			sound.SePlayer.clip = (AudioClip)Resources.Load(SEPath[num.ToString()]);
			sound.SePlayer.volume = 0.25f * SaveData.Common.SeVolume;
			sound.SePlayer.Play();
		}
	}

	public static void PlaySystemSE(int num)
	{
		if (SaveData.Common.SystemSound && Find() && sound.SystemSePlayer != null)
		{
			sound.SystemSePlayer.clip = (AudioClip)Resources.Load(SEPath[num.ToString()]);
			sound.SystemSePlayer.volume = 0.25f * SaveData.Common.SeVolume;
			sound.SystemSePlayer.Play();
		}
	}

	public static void PlayVoice(string fileName, string chara, Action callback)
	{
		// A chara that is not an integer falls back to id 18, and an unseen id gets voice level 2
		// in the save data even when the controller is not found.
		int charaId = 18;
		charaId = ((!int.TryParse(chara, out charaId)) ? 18 : charaId);
		SaveData.CommonData common = SaveData.Common;
		if (!common.VoiceVolume.ContainsKey(charaId))
		{
			common.VoiceVolume[charaId] = 2;
		}
		if (!Find())
		{
			return;
		}
		if (sound.VoicePlayer != null)
		{
			AudioClip audioClip = (AudioClip)Resources.Load("voice/" + fileName);
			if (audioClip == null)
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}
			sound.VoicePlayer.clip = audioClip;
			sound.VoicePlayer.volume = 0.25f * common.VoiceVolume[charaId];
			float length = sound.VoicePlayer.clip.length;
			if (audioClip != null)
			{
				sound.VoicePlayer.Play();
			}
			if (audioClip != null && callback != null)
			{
				// Only one voice callback is pending at a time. A 3 s clip with AutoSpeed 5 passes
				// 3.5 s to Game.Delay.
				if (VoiceAutoCoroutine != null)
				{
					Game.Mono.StopCoroutine(VoiceAutoCoroutine);
				}
				VoiceAutoCoroutine = Game.Delay(length + 0.1f * common.AutoSpeed, callback);
				Game.Mono.StartCoroutine(VoiceAutoCoroutine);
			}
		}
	}

	private static IEnumerator PlayAssetBundle(string fileName)
	{
		// Unloading with false keeps the loaded clip usable after the bundle is released.
		AssetBundleCreateRequest fileReq = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/voice");
		yield return fileReq;
		if (fileReq.assetBundle == null)
		{
			Debug.Log("Error" + fileReq);
		}
		else
		{
			AssetBundle bundle = fileReq.assetBundle;
			AssetBundleRequest request = bundle.LoadAssetAsync(fileName);
			yield return request;
			if (request.asset == null)
			{
				Debug.Log("No Assets found");
				bundle.Unload(false);
			}
			else
			{
				sound.VoicePlayer.clip = request.asset as AudioClip;
				sound.VoicePlayer.Play();
				bundle.Unload(false);
			}
		}
	}

	public static void StopVoice()
	{
		if (!Find())
		{
			return;
		}
		if (sound.VoicePlayer != null)
		{
			sound.VoicePlayer.Stop();
		}
	}

	public static void StopSE()
	{
		if (!Find())
		{
			return;
		}
		if (sound.SePlayer != null)
		{
			sound.SePlayer.Stop();
		}
	}

	public static void SetVolume(float value)
	{
		if (!Find())
		{
			return;
		}
		// A negative value refreshes only the master level. Value 0.5 with saved BgmVolume 2 gives
		// master 0.5 and volume 0.25.
		if (value >= 0f)
		{
			sound.bgmVolume = value;
		}
		sound.MasterVolume = 0.25f * SaveData.Common.BgmVolume;
		sound.Player.volume = sound.bgmVolume * sound.MasterVolume;
	}

	private static bool Find()
	{
		if (sound != null)
		{
			return true;
		}
		// Looked up once by the name SoundController and cached in the static field.
		sound = GameObject.Find("SoundController").GetComponent<SoundController>();
		return sound != null;
	}

	public static AudioSource GetBGMSource()
	{
		if (!Find())
		{
			return null;
		}
		return sound.Player;
	}

	public static AudioSource GetVideoSource()
	{
		if (!Find())
		{
			return null;
		}
		return sound.VideoSoundPlayer;
	}
}
