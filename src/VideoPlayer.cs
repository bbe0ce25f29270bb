using UnityEngine;
using System;
using System.IO;

public class VideoPlayer : MonoBehaviour {
	
	public GameObject target;
	public string movieName;
	private Action onEnd;

	private MovieTexture movie;
	
	private bool WaitForEnd;
	
	private static bool playLock;
	
	// キー入力対応 
	private KeyInput key;
	
	
	/// <summary>
	/// Entry point: builds a full-screen video object, starts playback and a fallback timer, and
	/// returns the object, or null while another video holds the lock.
	/// </summary>
	static public GameObject PlayVideo (string movieName, Action onEnd=null)
	{
		// 占有状態チェック 存在する間は動画再生不可
		if (playLock)
			return null;
		
		// playLock is static, so it is shared by every player and released only in End.
		playLock = true;
		
		// ビデオ用コンテナ　新規生成をしている
		GameObject target = null;
		
		Debug.Log ("PlayVideo" + movieName);
		
		target = new GameObject ();
		
		UnityEngine.Video.VideoPlayer vp = target.AddComponent<UnityEngine.Video.VideoPlayer> ();
		
		vp.targetCamera = Camera.main;
		
		// 描画方式の変更
		vp.renderMode = UnityEngine.Video.VideoRenderMode.CameraNearPlane;
		
		vp.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
		
		// 動画の音声を出力するオーディオソースを指定
		vp.SetTargetAudioSource (0, SoundController.GetVideoSource ());
		
		// 画面内に収める設定
		vp.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitInside;
		
		// 動画ファイルのパス指定
		if (GameInitialize.Lang == GameInitialize.Language.en) {
			// English first looks for the movie in its own language subfolder and falls back to
			// the common Movies folder when the file is absent there.
			if (File.Exists (Application.streamingAssetsPath + "/ZH/Movies/" + movieName + ".mp4")) {
				vp.url = "file:///" + Application.streamingAssetsPath + "/ZH/Movies/" + movieName + ".mp4";
			} else {
				vp.url = "file:///" + Application.streamingAssetsPath + "/Movies/" + movieName + ".mp4";
			}
		} else {
			vp.url = "file:///" + Application.streamingAssetsPath + "/Movies/" + movieName + ".mp4";
		}

		vp.targetCamera = Camera.main;
		vp.Play();

		float t = 0;

		// Fixed playback lengths in seconds for the known movies; any other name leaves t at 0 as
		// the delay before End.
		switch (movieName) {
		case "OP":
			t = 115;
			break;
		case "LOOP":
			t = 12;
			break;
		case "ED":
			t = 167;
			break;
		}

		Debug.Log("t = " + t);
		
		// 再生時間の経過後に終了
		Game.Mono.StartCoroutine (Game.Delay (t, () => {
			if (target != null) {
				target.GetComponent<VideoPlayer>().End();
			}
		}));
		
		// 生成コンポーネントクリック終了などの設定
		if (target != null) {
			target.transform.localScale = new Vector3 (1280, 720, 1);
			target.AddComponent<VideoPlayer> ();
			target.GetComponent<VideoPlayer> ().target = target;
			target.transform.position = new Vector3 (0,0,-900);
			target.name = "VideoPlayer";
			target.GetComponent<VideoPlayer> ().movieName = movieName;
			target.GetComponent<VideoPlayer> ().onEnd = onEnd;
		}
		
		// A full-screen 1280x720 invisible button makes any click end the video; parenting it to
		// target removes it along with the video.
		Button skipButton=Game.NewEmptyButton(0, 0, 1280, 720, 0);
		skipButton.name="Next";
		skipButton.GetComponent<Renderer>().sortingOrder=Game.LayerUI; // クリックを受け付けるよう前面に置く
		
		skipButton.OnClicked = () => {
			target.GetComponent<VideoPlayer>().End();
		};
		
		skipButton.transform.parent = target.transform;
		
		return target;
	}
	
	
	
	private void Start() {
		
		// Key handlers are attached only after one second, so Submit or Cancel pressed in the
		// first second does not end playback.
		StartCoroutine (Game.Delay (1.0f, () => {
			
			key = gameObject.AddComponent<KeyInput>();
			key.OnSubmitKey = () => { End(); };
			key.OnCancelKey = () => { End(); };
		}));
		
		Debug.Log ("Start Mivie");
	}
	
	
	
	// 終了処理
	private void End() {
		
		// The timer, the skip button and the keys can all call End; once the lock is released,
		// later calls return here without running the teardown again.
		if (!playLock)
			return;
		
		Debug.Log ("End Mivie");
		

		// 動画を停止してオブジェクトを破棄する
		if (target != null) {
			UnityEngine.Video.VideoPlayer vp = target.GetComponent<UnityEngine.Video.VideoPlayer>();
			vp.Stop();
			Destroy (target);

		}
		
		// The lock is released before onEnd runs, so onEnd may start the next movie, and a throw
		// from onEnd leaves no lock behind. onEnd is cleared after it runs so that it fires once.
		playLock = false;
		
		if (onEnd != null) {
			onEnd();
			onEnd = null;
		}
		
		// 不要アセットを削除(巨大なので一応)
		Resources.UnloadUnusedAssets();
	}
	
	
	private void OnPreRender() {
	}
	
	private void OnPostRender() {
	}
	
	private void Update() {
	}
}
