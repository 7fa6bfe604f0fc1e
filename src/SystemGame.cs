// ----------------------------------------------------------------------------
// Namespaces
// ----------------------------------------------------------------------------
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
// ----------------------------------------------------------------------------


public class SystemGame : Singleton<SystemGame> 
{
	/// <summary>
	/// Declaration order is the puzzle's order: OnShake, MsgGetStick, MsgGetKey, MsgDoor, MsgStump
	/// and Update compare states with &lt;, &lt;= and &gt;=. Reordering or inserting a member
	/// changes which handlers react in which states.
	/// </summary>
	public enum ePuzzleState
	{
		Start,
		LookedAtStump,
		KnockedDownStick,
		GotStick,
		StickOnFire,
		BadgerAppeared,
		KeyOnRoof,
		KeyOnFloor,
		GotKey,
		GameComplete,
	}


	/// <summary>
	/// Set to Started either in Awake when the cutscene is skipped or at the end of SequenceTitle;
	/// this class only writes it.
	/// </summary>
	public enum eState
	{
		Title,
		Started,
	}


	// ----------------------------------------------------------------------------
	// Serialized variables
	// ----------------------------------------------------------------------------
	[SerializeField] private bool m_skipCutscene = false;

	// UI
	[SerializeField] private Color m_guiTitleColor = Color.black;
	/// <summary>
	/// Overlay whose colour alpha the fade coroutines drive: up to 1 in SequenceFadeOut to cover
	/// the view, down to 0 in SequenceFadeIn to reveal it.
	/// </summary>
	[SerializeField] [Header("UI")] private Image m_guiFadeToBlack;
	[SerializeField] private GameObject m_guiTitle;
	[SerializeField] private GameObject m_guiTitleText;
	[SerializeField] private GameObject m_guiLannevexText;
	[SerializeField] private Story m_story;
	[SerializeField] private Transform m_guiControls;
	[SerializeField] private GameObject m_UISnowParticles;

	// Audio
	[SerializeField] [Header("Audio")] private AudioCue m_fireAmbience;
	[SerializeField] private AudioCue m_windAmbience;
	[SerializeField] private AudioCue m_music;
	[SerializeField] private AudioCue m_titleSting;
	[SerializeField] private AudioCue m_playerSpawn;
	[SerializeField] private AudioCue m_doorUnlock;
	[SerializeField] private AudioCue m_playerEnterHouse;
	[SerializeField] private AudioCue m_soundEatApple;
	[SerializeField] private AudioCue m_soundKeyFly;

	// Game
	[SerializeField] [Header("Game")] private Player m_player;
	[SerializeField] private GameObject m_applePrefab;
	/// <summary>
	/// Must hold at least one entry: SpawnApple picks an index with Random.Range(0, Length), whose
	/// upper bound is exclusive.
	/// </summary>
	[SerializeField] private Transform[] m_appleSpawnPositions;
	/// <summary>
	/// Its child count caps new apples at 6, and every child with a Rigidbody is flung on each
	/// shake.
	/// </summary>
	[SerializeField] private Transform m_appleContainer;
	/// <summary>
	/// Knocked out of the tree by SpawnStick and bumped by later shakes. SequenceSeeBadger moves it
	/// to the player's stick position and reactivates it.
	/// </summary>
	[SerializeField] private GameObject m_stickInTree;
	[SerializeField] private GameObject m_badger;
	[SerializeField] private GameObject m_key;
	/// <summary>
	/// Update uses its distance to the player to set the fire ambience volume.
	/// </summary>
	[SerializeField] public Transform m_fire;
	[SerializeField] private Renderer[] m_houseGlassRenderers;
	[SerializeField] private Color m_houseGlassLightsOnColor;
	[SerializeField] private GameObject m_appleEatEffect;

	// Camera
	[SerializeField] [Header("Camera")] private GlobeCamera m_camera;
	[SerializeField] private RotationAnimator m_introCamera;

	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Static
	// ----------------------------------------------------------------------------	
	private eState m_state;
	/// <summary>
	/// Advanced by the Msg handlers, OnShake, KnockDownKey and the sequences, and read by the hint
	/// list in Update.
	/// </summary>
	public ePuzzleState m_puzzleState = ePuzzleState.Start;
	/// <summary>
	/// While true, every Msg handler returns at once, so touches during a cutscene are dropped, not
	/// queued.
	/// </summary>
	private bool m_inCutscene = false;
	private bool m_moveEnabled = false;
	/// <summary>
	/// Zero picks DOOR1 with movement locked; any later try plays DOOR2.
	/// </summary>
	private int m_doorTries = 0;
	/// <summary>
	/// Zero marks the first dark look at the stump, which sets LookedAtStump; later looks play
	/// STUMP2.
	/// </summary>
	private int m_stumpTriesDark = 0;
	/// <summary>
	/// Zero plays the full badger reveal; later looks only play BADGERSWEAR.
	/// </summary>
	private int m_stumpTriesBadger = 0;
	/// <summary>
	/// Counts apples fed while in BadgerAppeared. The third starts the key throw, and the count
	/// also picks the badger dialog and the hint text.
	/// </summary>
	private int m_badgerApples = 0;
	/// <summary>
	/// True only on the frame Escape goes down. The first fade, wait or dialog loop that sees it
	/// clears it, so one press cuts short the step that reads it first.
	/// </summary>
	private bool m_skip = false;
	/// <summary>
	/// CoroutineWaitForDialog treats a stopped source as finished only while the window has focus.
	/// </summary>
	private bool m_hasFocus = false;
	/// <summary>
	/// Stops a second SequenceShowControls from starting while one is still running.
	/// </summary>
	private bool m_showingControls = false;
	/// <summary>
	/// Only the first two shakes play dialog. Every shake still increments this.
	/// </summary>
	private int m_timesShaken = 0;
	/// <summary>
	/// Source of the most recent PlayDialog, or null after a skip. SequenceSeeBadger and
	/// SequenceWin read its clip length to time a zoom.
	/// </summary>
	private AudioSource m_dialogAudioSource = null;
	/// <summary>
	/// Stays null until SequenceStart runs, so Update skips the fire volume when the intro is
	/// skipped.
	/// </summary>
	private AudioSource m_fireAudioSource = null;
	private AudioSource m_ambientAudioSource = null;
	/// <summary>
	/// Only the first eaten apple plays APPLE1.
	/// </summary>
	private int m_applesEaten = 0;

	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Constructor
	// ----------------------------------------------------------------------------
	public SystemGame() { }
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Public functions
	// ----------------------------------------------------------------------------
	public static bool GetInCutscene() { return m_instance.m_inCutscene;}

	public static bool GetMoveEnabled() { return m_instance.m_moveEnabled;}

	/// <summary>
	/// Every shake schedules an apple after 0.25 s and starts SequenceShake. The state picks what
	/// else moves. Example: in LookedAtStump the state becomes KnockedDownStick at once and the
	/// stick drops 0.25 s later, so a second quick shake bumps the stick instead of dropping it
	/// again.
	/// </summary>
	public void OnShake()
	{
		// Invoke looks the method up by its string name, so renaming SpawnApple or the other
		// targets breaks these calls without a compile error.
		Invoke("SpawnApple", 0.25f);
		StartCoroutine(SequenceShake());

		if(m_puzzleState == ePuzzleState.LookedAtStump)
		{
			m_puzzleState = ePuzzleState.KnockedDownStick;
			Invoke("SpawnStick", 0.25f);
		}
		else if(m_puzzleState == ePuzzleState.KnockedDownStick || m_puzzleState >= ePuzzleState.BadgerAppeared)
		{
			Invoke("BumpStick", 0.25f);
		}

		// This check is separate from the stick one, so in KeyOnRoof both BumpStick and
		// KnockDownKey run after the delay.
		if(m_puzzleState == ePuzzleState.KeyOnRoof)
		{
			// The state only becomes KeyOnFloor inside KnockDownKey, 0.25 s later. A shake before
			// then schedules another KnockDownKey.
			Invoke("KnockDownKey", 0.25f);
		}
		else if(m_puzzleState == ePuzzleState.KeyOnFloor)
		{
			Invoke("BumpKey", 0.25f);
		}
	}

	/// <summary>
	/// Flings every existing apple first, with an upward speed of 20 to 60, then adds one new apple
	/// only if the container holds fewer than 6 children at that moment.
	/// </summary>
	private void SpawnApple()
	{
		// Move exisiting apples 
		for(int i = 0; i < m_appleContainer.childCount; i++)
		{
			var rb = m_appleContainer.GetChild(i).GetComponent<Rigidbody>();
			// Children without a Rigidbody are left where they are.
			if(rb != null)
			{
				rb.velocity = new Vector3(Random.Range(-20f, 20f), Random.Range(20f, 60f), Random.Range(-20f, 20f));
			}
		}

		// Spawn new apple
		if(m_appleContainer.childCount < 6)
		{
			// Parenting to the container makes the new apple count toward the cap of 6 on the next
			// shake.
			var apple = Instantiate(m_applePrefab, m_appleSpawnPositions[Random.Range(0, m_appleSpawnPositions.Length)].position, Quaternion.identity, m_appleContainer) as GameObject;
			apple.GetComponent<Rigidbody>().velocity = new Vector3(Random.Range(-5f, 5f), Random.Range(0f, 10f), Random.Range(-5f, 5f));
		}
	}

	private void SpawnStick()
	{
		m_stickInTree.transform.localPosition = new Vector3(-1.9f, 7.75f, -10.9f);
		// Copies the new transform position into the Rigidbody so physics starts from the new spot
		// when the body stops being kinematic.
		m_stickInTree.GetComponent<Rigidbody>().position = m_stickInTree.transform.position;
		m_stickInTree.GetComponent<Rigidbody>().isKinematic = false;
		m_stickInTree.GetComponent<Rigidbody>().velocity =  new Vector3(20, 10, 5);
		// Angular velocity is in radians per second about world x and is limited by the body's
		// maxAngularVelocity, so this gives a fast spin.
		m_stickInTree.GetComponent<Rigidbody>().angularVelocity = Vector3.right * 360;
	}

	private void BumpStick()
	{
		// Only has a visible effect once SpawnStick has made the body non-kinematic, because a
		// kinematic body ignores velocity.
		m_stickInTree.GetComponent<Rigidbody>().velocity = new Vector3(Random.Range(-20f, 20f), Random.Range(10f, 30f), Random.Range(-20f, 20f));
		m_stickInTree.GetComponent<Rigidbody>().angularVelocity = Vector3.right * 360;
	}

	private void KnockDownKey()
	{
		// Places the key at a fixed local position before physics takes over, since the throw
		// animation has just been driving it.
		m_key.transform.localPosition = new Vector3(-3.18f, 7.36f, -0.15f);
		m_key.GetComponent<Rigidbody>().isKinematic = false;
		m_key.GetComponent<Rigidbody>().velocity = new Vector3(-5, 5, 10);
		m_key.GetComponent<Rigidbody>().angularVelocity = Vector3.right * 360;
		// Set here and not in OnShake, so KeyOnFloor starts only once the key is actually falling.
		m_puzzleState = ePuzzleState.KeyOnFloor;
	}

	private void BumpKey()
	{
		// Same random kick as BumpStick, used for the key once it is on the floor.
		m_key.GetComponent<Rigidbody>().velocity = new Vector3(Random.Range(-20f, 20f), Random.Range(10f, 30f), Random.Range(-20f, 20f));
		m_key.GetComponent<Rigidbody>().angularVelocity = Vector3.right * 360;
	}

	/// <summary>
	/// Unity calls this when the window gains or loses focus.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus) { m_hasFocus = hasFocus; }

	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Monobehavior functions
	// ----------------------------------------------------------------------------
	private void Awake()
	{
		SetSingleton();

		m_guiTitle.gameObject.SetActive(true);
		// The badger and the key stay hidden until SequenceSeeBadger and SequenceBadgerThrowKey
		// show them.
		m_badger.SetActive(false);
		m_key.SetActive(false);

		if(m_skipCutscene) 
		{
			// The skip path jumps straight into play: title hidden, player active, zoom set with a
			// zero time, movement on. None of the intro coroutines run, so no ambience sources are
			// created.
			m_guiTitle.gameObject.SetActive(false);
			SetState(eState.Started);
			m_player.gameObject.SetActive(true);
			m_camera.SetZoom(1, 0.0f);
			EndCutscene();
		}
		else
		{
			StartCoroutine(SequenceTitle());
		}
	}

	private void Update()
	{
		// DEBUG
		if(Input.GetKey(KeyCode.Tab))
		{
			if(Input.GetKeyDown(KeyCode.K))
			{
				// Forces the key throw from any state.
				m_puzzleState = ePuzzleState.KeyOnRoof;
				StartCoroutine(SequenceBadgerThrowKey());
			}
		}

		// Processing
		m_skip = Input.GetKeyDown(KeyCode.Escape);

		// Audio
		if((m_fireAudioSource) && m_puzzleState < ePuzzleState.GameComplete)
		{
			// Mathf.Lerp clamps t to 0..1, so the volume is 0.25 within 2 units and 0 beyond 12.
			// Example: at distance 7, t = 0.5, giving 0.125. It stops once GameComplete, so
			// SequenceWin's fade-out is not overridden.
			float fireVolumeDistance = Vector3.Distance(m_fire.position, m_player.transform.position);
			SystemAudio.SetVolume(m_fireAudioSource, Mathf.Lerp(0.25f, 0, (fireVolumeDistance - 2) / 10));
		}

		// Return opens the controls panel only while movement is enabled; Escape opens it at any
		// time and also sets m_skip on the same frame.
		if((((GetMoveEnabled() && Input.GetKeyDown(KeyCode.Return))) || Input.GetKeyDown(KeyCode.Escape)))
		{
			if(m_showingControls == false)
			{
				StartCoroutine(SequenceShowControls());
			}
		}

		// H works while movement is enabled, F1 at any time. Both show the controls and add one
		// random hint for the current state. GameComplete has no case, so no hint is added then.
		if(((GetMoveEnabled() && Input.GetKeyDown(KeyCode.H))) || Input.GetKeyDown(KeyCode.F1))
		{
			if(m_showingControls == false)
			{
				StartCoroutine(SequenceShowControls());
			}

			var validHints = new System.Collections.Generic.List<string>();
			switch(m_puzzleState)
			{
			case ePuzzleState.Start:
				validHints.Add("Look around");
				validHints.Add("Explore");
				validHints.Add("Shake it up!");
				validHints.Add("That stump sure looks interesting!");
				validHints.Add("You're stumped aren't you?");
				break;

			case ePuzzleState.LookedAtStump:
				validHints.Add("It's too dark to see what's in the stump...");
				validHints.Add("Shake it baby!");
				validHints.Add("Shake it up!");
				break;

			case ePuzzleState.KnockedDownStick:
				validHints.Add("It's too dark to see what's in the stump...");
				validHints.Add("Maybe there's something on the ground to help!");
				break;

			case ePuzzleState.GotStick:
				validHints.Add("Maybe I can get some light to that stump...");
				validHints.Add("It's too dark to see what's in the stump...");
				validHints.Add("This branch looks very flammable...");
				validHints.Add("I have a burning desire to poke this stick into things");
				break;

			case ePuzzleState.StickOnFire:
				validHints.Add("This flame is really lighting things up");
				validHints.Add("It's too dark to see what's in the stump...");
				validHints.Add("You're stumped aren't you?");
				break;

			case ePuzzleState.BadgerAppeared:
				validHints.Add("That badger's guarding a key");
				validHints.Add("Gotta get the key from that badger");
				validHints.Add("Shake it baby!");
				validHints.Add("Shake it up!");
				// The hint shifts once the badger has eaten its first apple.
				if(m_badgerApples < 1)
				{
					validHints.Add("Maybe the badger's hungry");
					validHints.Add("Do badger's eat apples?");
				}
				else
				{
					validHints.Add("That badger sure likes those apples");
				}
				break;

			case ePuzzleState.KeyOnRoof:
				validHints.Add("Shake it baby!");
				validHints.Add("Shake it up!");
				break;

			case ePuzzleState.KeyOnFloor:
				validHints.Add("There was a key around here somewhere...");
				validHints.Add("Now where was that key?");
				break;

			case ePuzzleState.GotKey:
				validHints.Add("Perhaps you should try the door?");
				break;
			}
			// Random.Range with ints excludes the upper bound, so each hint in the list is equally
			// likely.
			if(validHints.Count > 0)
				m_story.AddStory(validHints[Random.Range(0, validHints.Count)]);
		}
	}

	public void MsgPlayerApple(GameObject source)
	{
		if(m_inCutscene == true) 
		{
			return;
		}
		// The collider object is a child of the apple, so its parent is the apple that gets moved,
		// shaken and destroyed.
		StartCoroutine(SequenceEatApple(source.transform.parent.gameObject));
	}

	public void MsgBadgerApple(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		// Only counts in BadgerAppeared. Each fed apple is destroyed; the third moves the state to
		// KeyOnRoof and throws the key, while the first two play the badger's eating dialog.
		if(m_puzzleState == ePuzzleState.BadgerAppeared)
		{
			m_badgerApples++;
			Destroy(source.transform.parent.gameObject);
			if(m_badgerApples == 3)
			{
				m_puzzleState = ePuzzleState.KeyOnRoof;
				StartCoroutine(SequenceBadgerThrowKey());
			}
			else
			{
				StartCoroutine(SequenceBadgerGetApple());
			}
		}
	}

	public void MsgGetStick(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		// Accepted in any state before GotStick, including Start and LookedAtStump.
		if(m_puzzleState < ePuzzleState.GotStick)
		{
			m_puzzleState = ePuzzleState.GotStick;
			m_player.SetStickVisible(true);
			source.transform.parent.gameObject.SetActive(false);
			StartCoroutine(SequenceStick());
		}
	}

	public void MsgGetKey(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		if(m_puzzleState < ePuzzleState.GotKey)
		{
			m_puzzleState = ePuzzleState.GotKey;
			m_player.SetKeyVisible(true);
			// The key object in the world is hidden, and the player shows a key instead.
			source.transform.parent.gameObject.SetActive(false);
		}
	}

	public void MsgDoor(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		// Before GotKey the door only plays a refusal line; from GotKey onward any touch wins the
		// game.
		if(m_puzzleState < ePuzzleState.GotKey)
		{
			StartCoroutine(SequenceTryDoor());
		}
		else
		{
			StartCoroutine(SequenceWin());
		}
	}

	public void MsgFire(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		// Lights the stick only in GotStick; later touches of the fire do nothing.
		if(m_puzzleState == ePuzzleState.GotStick)
		{
			m_player.SetStickFireVisible(true);
			m_puzzleState = ePuzzleState.StickOnFire;
			StartCoroutine(SequenceStickLit());
		}
	}

	public void MsgStump(GameObject source)
	{
		if(m_inCutscene == true)
		{
			return;
		}

		// Start through GotStick give the dark-stump dialog. StickOnFire or BadgerAppeared give
		// the badger. Any later state ignores the stump.
		if(m_puzzleState <= ePuzzleState.GotStick)
		{
			StartCoroutine(SequenceStumpDark());
		}
		else if(m_puzzleState == ePuzzleState.StickOnFire || m_puzzleState == ePuzzleState.BadgerAppeared)
		{
			StartCoroutine(SequenceSeeBadger());
		}
	}
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Sequences - IEnumerator
	// ----------------------------------------------------------------------------
	private IEnumerator SequenceTitle()
	{
		// Play music
		SystemAudio.PlayMusic(m_music, 0);

		// Keep controls hidden so the player doesn't give away the game
		StartCutscene();

		// Logo shows
		m_guiLannevexText.SetActive(true);
		m_guiTitleText.SetActive(false);
		// Yielding the returned Coroutine makes the title wait until the overlay has gone from
		// opaque to clear.
		yield return FadeIn(0.4f);

		// Play logo stinger
		SystemAudio.Play(m_titleSting);

		// Wait for logo to linger
		yield return new WaitForSeconds(1);

		// Wait for key or mouse press
		yield return new WaitUntil(() => Input.anyKeyDown);

		// Fade out logo
		yield return FadeOut(0.4f, m_guiTitleColor);

		// Wait a short time
		yield return Wait(1);

		// Swaps the logo for the title text while the overlay in m_guiTitleColor covers the
		// screen.
		m_guiLannevexText.SetActive(false);
		m_guiTitleText.SetActive(true);
		// INTRO1 plays to its end, or until Escape, before the title fades in.
		yield return PlayDialog("INTRO1");

		yield return FadeIn(2.0f, m_guiTitleColor);

		// Wait until the player presses a key
		yield return new WaitUntil(() => Input.anyKeyDown);

		// SequenceStart runs as its own coroutine; this one ends right after the state is set.
		StartCoroutine(SequenceStart());
		SetState(eState.Started);
	}

	private IEnumerator SequenceStart()
	{
		StartCutscene();

		// Animate camera
		m_player.gameObject.SetActive(false);
		// The player is hidden here so that the later drop-in reveals them.
		yield return FadeOut(1.0f);
		m_guiTitle.gameObject.SetActive(false);

		// Data
		m_UISnowParticles.SetActive(false);

		// Camera
		m_camera.SetZoom(1.0f, 30.0f);
		m_introCamera.Play(30.0f);

		// Audio
		m_ambientAudioSource = SystemAudio.Play(m_windAmbience);
		// These sources are kept so Update can set the fire volume and SequenceWin can fade both
		// out.
		m_fireAudioSource = SystemAudio.Play(m_fireAmbience);

		// Cutscene
		m_camera.SetFocus(m_introCamera.transform.FindChild("Focus"));
		// Not yielded, so INTRO2 plays while the 3 s fade-in runs; WaitForDialog then waits on the
		// same source.
		PlayDialog("INTRO2");
		yield return FadeIn(3.0f);
		yield return WaitForDialog();

		// Drop player in to scene
		SystemAudio.Play(m_playerSpawn);
		m_camera.SetZoom(1.0f, 0.0f);
		m_player.gameObject.SetActive(true);
		m_camera.SetFocus(m_player.transform);

		// Final bit
		yield return Wait(0.5f);
		yield return PlayDialog("INTRO3");

		// Movement is on before the controls panel appears.
		EndCutscene();
		StartCoroutine(SequenceShowControls());
	}

	private IEnumerator SequenceShowControls()
	{
		m_showingControls = true;
		m_guiControls.gameObject.SetActive(true);
		// Fades in over 0.5 s and holds for at least 4 s.
		yield return FadeGuiControls(1.0f, 0.5f);
		yield return new WaitForSeconds(4);

		// Input.anyKey is true while any key is held, so a key still held after the 4 s ends the
		// wait at once.
		yield return new WaitUntil(() => Input.anyKey);

		yield return FadeGuiControls(0.0f, 0.5f);
		m_guiControls.gameObject.SetActive(false);
		m_showingControls = false;
	}

	private IEnumerator SequenceShake()
	{
		m_timesShaken++;
		// From the third shake onward the coroutine ends here, though OnShake still spawns apples
		// and knocks things.
		if(m_timesShaken > 2)
		{
			yield break;
		}

		yield return Wait(0.5f);
		// Movement stays allowed, but m_inCutscene makes every Msg handler ignore touches until
		// the line ends.
		StartCutscene(true);
		m_camera.SetZoom(1.2f, 0.5f);
		if(m_timesShaken == 1)
		{
			yield return PlayDialog("SHAKE1");
		}
		else
		{
			yield return PlayDialog("SHAKE2");
		}
		m_camera.SetZoom(1, 0.5f);
		EndCutscene();
	}

	private IEnumerator SequenceEatApple(GameObject apple)
	{
		StartCutscene();

		// Orientate player
		m_player.Face(apple);

		// Bring to hand
		var appleRigidbody = apple.GetComponent<Rigidbody>();
		// Made kinematic so physics does not fight the iTween move of one unit up in local space
		// over 0.2 s.
		appleRigidbody.isKinematic = true;
		iTween.MoveTo(apple, iTween.Hash("position", apple.transform.localPosition + Vector3.up, "islocal", true, "time", 0.2f));
		m_camera.SetZoom(1.5f, 0.5f);

		// Wait
		yield return Wait(0.5f);

		// Eat
		iTween.ShakePosition(apple, iTween.Hash("amount", Vector3.one * 0.25f, "time", 0.5f));
		Instantiate(m_appleEatEffect, apple.transform.position, m_appleEatEffect.transform.rotation, apple.transform.parent);
		var appleEat = SystemAudio.Play(m_soundEatApple);

		// Finsh when eaten
		yield return new WaitUntil(() => (appleEat.isPlaying == false));

		yield return Wait(0.2f);
		Destroy(apple);

		// Dialog
		if(m_applesEaten == 0)
		{
			// Movement is already off from StartCutscene(); re-enabling after APPLE1 lets the
			// player move during the closing wait while m_inCutscene is still true.
			SetMoveEnabled(false);
			yield return PlayDialog("APPLE1");
			SetMoveEnabled(true);
		}
		// Incremented after the check, so 0 means this is the first apple.
		m_applesEaten++;
		m_camera.SetZoom(1, 0.5f);

		yield return Wait(0.5f);
		EndCutscene();
	}

	private IEnumerator SequenceStick()
	{
		StartCutscene(true);
		m_camera.SetZoom(1.5f, 0.5f);
		yield return PlayDialog("BRANCH");
		m_camera.SetZoom(1, 0.5f);
		EndCutscene();
	}

	private IEnumerator SequenceStickLit()
	{
		StartCutscene(true);
		m_camera.SetZoom(1.5f, 0.5f);
		yield return PlayDialog("BRANCHLIT");
		m_camera.SetZoom(1f, 0.5f);
		EndCutscene();
	}

	private IEnumerator SequenceTryDoor()
	{
		StartCutscene(true);
		if(m_doorTries == 0)
		{
			SetMoveEnabled(false);
			// Only the first try locks movement and turns the player toward the world origin.
			m_player.Face(Vector3.zero);
			m_camera.SetZoom(1.5f, 0.5f);
			yield return PlayDialog("DOOR1");
			m_camera.SetZoom(1, 0.5f);
		}
		else
		{
			m_camera.SetZoom(1.5f, 0.5f);
			yield return PlayDialog("DOOR2");
			m_camera.SetZoom(1, 0.5f);
		}
		m_doorTries++;
		EndCutscene();
	}

	private IEnumerator SequenceStumpDark()
	{
		StartCutscene(true);
		if(m_stumpTriesDark == 0)
		{
			// OnShake needs LookedAtStump before it drops the stick.
			m_puzzleState = ePuzzleState.LookedAtStump;
			SetMoveEnabled(false);
			m_player.Face(m_badger);
			m_camera.SetZoom(1.5f, 0.5f);
			yield return PlayDialog("STUMP1");
			m_camera.SetZoom(1, 0.5f);
		}
		else
		{
			m_camera.SetZoom(1.5f, 0.5f);
			yield return PlayDialog("STUMP2");
			m_camera.SetZoom(1, 0.5f);
		}
		m_stumpTriesDark++;
		EndCutscene();
	}

	private IEnumerator SequenceSeeBadger()
	{
		StartCutscene(true);
		if(m_stumpTriesBadger == 0)
		{
			m_puzzleState = ePuzzleState.BadgerAppeared;
			SetMoveEnabled(false);
			m_player.Face(m_badger);
			PlayDialog("BADGER1");
			// Waits for the end of the frame before reading the clip length; the zoom to 1.9 then
			// takes exactly as long as BADGER1.
			yield return new WaitForEndOfFrame();
			m_camera.SetZoom(1.9f, m_dialogAudioSource.clip.length);
			yield return WaitForDialog();
			// The badger appears only after BADGER1 has finished or been skipped.
			m_badger.SetActive(true);

			m_player.SetStickVisible(false);
			// The held stick goes back into the world at the player's stick position, where later
			// shakes can bump it.
			m_stickInTree.transform.position = m_player.GetStickPos();
			m_stickInTree.SetActive(true);

			yield return PlayDialog("BADGER2");

			m_camera.SetZoom(1, 1f);
		}
		else
		{
			// Not yielded, so EndCutscene runs at once and the line plays while the player can
			// act.
			PlayDialog("BADGERSWEAR");
		}
		m_stumpTriesBadger++;

		EndCutscene();
	}

	private IEnumerator SequenceBadgerGetApple()
	{
		StartCutscene(true);
		// The badger is hidden during its eating line. MsgBadgerApple has already incremented the
		// count, so 1 and 2 pick the first two lines.
		m_badger.SetActive(false);
		if(m_badgerApples == 1)
		{
			yield return PlayDialog("BADGERAPPLE1");
		}
		else if(m_badgerApples == 2)
		{
			yield return PlayDialog("BADGERAPPLE2");
		}
		else
		{
			yield return PlayDialog("BADGERAPPLE3");
		}

		m_badger.SetActive(true);
		EndCutscene();
	}

	private IEnumerator SequenceBadgerThrowKey()
	{
		StartCutscene();

		m_player.Face(m_badger);
		// Movement is off from StartCutscene() and is turned back on only after the key lands.
		m_badger.SetActive(false);

		yield return PlayDialog("BADGERAPPLE4");

		// Fly key across
		m_soundKeyFly.Play();
		m_key.SetActive(true);
		var keyAnimator = m_key.GetComponent<Animator>();
		keyAnimator.enabled = true;
		keyAnimator.Play("AnimKeyThrow");

		// Wait for key to land
		yield return new WaitForEndOfFrame();
		// Waits until layer 0 of the Animator is in a state named Idle, so the throw must lead
		// into a state with that exact name or this never ends.
		yield return new WaitUntil(() => (keyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle")));
		m_puzzleState = ePuzzleState.KeyOnRoof;
		// Disabling the Animator lets the Rigidbody, released later by KnockDownKey, move the key.
		keyAnimator.enabled = false;
		SetMoveEnabled(true);

		m_camera.SetZoom(1.5f, 0.5f);
		yield return PlayDialog("KEYROOF");
		m_camera.SetZoom(1f, 0.5f);

		EndCutscene();
	}

	private IEnumerator SequenceWin()
	{
		// Set before anything else so Update stops driving the fire volume.
		m_puzzleState = ePuzzleState.GameComplete;

		StartCutscene();
		m_player.Face(Vector3.zero);
		m_player.SetKeyVisible(false);

		// Unlock
		SystemAudio.Play(m_doorUnlock);

		PlayDialog("OUTRO1");
		yield return new WaitForEndOfFrame();

		// Like the badger reveal, the zoom to 2 lasts as long as OUTRO1.
		m_camera.SetZoom(2f, m_dialogAudioSource.clip.length);
		yield return Wait(1.5f);

		// Enter
		m_player.gameObject.SetActive(false);
		SystemAudio.Play(m_playerEnterHouse);

		// Lights
		foreach(var eachRenderer in m_houseGlassRenderers)
		{
			// Each glass renderer tweens to the lit colour over 0.3 s.
			iTween.ColorTo(eachRenderer.gameObject, m_houseGlassLightsOnColor, 0.3f);
		}

		// New camera
		yield return WaitForDialog();
		// After OUTRO1 ends, the zoom and both ambience fades run over 20 s.
		m_camera.SetZoom(.3f, 20f);
		SystemAudio.Stop(m_fireAudioSource, 20f);
		SystemAudio.Stop(m_ambientAudioSource, 20f);

		yield return PlayDialog("OUTRO2");
		SystemAudio.StopMusic(0.0f);
		SystemAudio.Stop(m_fireAudioSource, 0.0f);
		// Not yielded, so the 0.1 s fade runs while OUTRO3 plays.
		FadeOut(0.1f);
		yield return PlayDialog("OUTRO3");

		yield return Wait(0.5f);

		EndCutscene();
		// Application.Quit has no effect in the Unity editor, only in a built player.
		Application.Quit();
	}
	// ----------------------------------------------------------------------------



	// ----------------------------------------------------------------------------
	// Functions - Coroutine
	// ----------------------------------------------------------------------------
	private Coroutine FadeOut(float time)
	{
		// Both overloads without a colour use the same fixed Color32, so the default fade out and
		// fade in match.
		return StartCoroutine(SequenceFadeOut(time, new Color32(56, 55, 54, 255)));
	}

	private Coroutine FadeOut(float time, Color color)
	{
		return StartCoroutine(SequenceFadeOut(time, color));
	}

	private IEnumerator SequenceFadeOut(float time, Color color)
	{
		float alpha = 0;

		while(alpha < 1)
		{
			// Alpha rises by deltaTime / time each frame. Example: time 0.4 at 60 fps adds about
			// 0.042 per frame, about 24 frames in total. Escape jumps straight to 1.
			alpha += Time.deltaTime / time;
			if(m_skip)
			{
				m_skip = false;
				alpha = 1;
			}
			m_guiFadeToBlack.color = color.WithAlpha(alpha);
			yield return new WaitForEndOfFrame();
		}

		// Sets exactly 1, since the last step can overshoot.
		m_guiFadeToBlack.color = color.WithAlpha(1);
	}

	private Coroutine FadeIn(float time)
	{
		return StartCoroutine(SequenceFadeIn(time, new Color32(56, 55, 54, 255)));
	}

	private Coroutine FadeIn(float time, Color color)
	{
		return StartCoroutine(SequenceFadeIn(time, color));
	}

	private IEnumerator SequenceFadeIn(float time, Color color)
	{
		float alpha = 1;

		while(alpha > 0)
		{
			// The mirror of SequenceFadeOut: alpha falls from 1 by deltaTime / time each frame,
			// with Escape jumping to 0.
			alpha -= Time.deltaTime / time;
			if(m_skip)
			{
				m_skip = false;
				alpha = 0;
			}
			m_guiFadeToBlack.color = color.WithAlpha(alpha);
			yield return new WaitForEndOfFrame();
		}

		// Sets exactly 0 after any overshoot below it.
		m_guiFadeToBlack.color = color.WithAlpha(0);
	}

	private Coroutine Wait(float time)
	{
		return StartCoroutine(SequenceWait(time));
	}

	private IEnumerator SequenceWait(float time)
	{
		float timer = time;
		while(timer > 0)
		{
			// Yields before counting, so even a zero time waits one frame.
			yield return new WaitForEndOfFrame();
			timer -= Time.deltaTime;
			// Escape ends the wait early and is consumed here.
			if(m_skip || timer <= 0)
			{
				timer = 0;
				m_skip = false;
			}
		}
	}

	private Coroutine PlayDialog(string name)
	{
		// Clips load from a Resources folder under Voice/ by name.
		var dialogFilename = "Voice/" + name;
		var dialogResource = Resources.Load(dialogFilename) as AudioClip;
		m_dialogAudioSource = SystemAudio.Play(dialogResource, 1f, 1f, false, 4, null);
		// Callers may ignore the returned wait; its loop still runs and can consume an Escape
		// press.
		return StartCoroutine(CoroutineWaitForDialog());
	}

	private Coroutine WaitForDialog()
	{
		return StartCoroutine(CoroutineWaitForDialog());
	}

	private IEnumerator CoroutineWaitForDialog()
	{
		bool finished = false;

		while(finished == false)
		{
			yield return new WaitForEndOfFrame();
			if(m_skip)
			{
				finished = true;
				m_skip = false;
				SystemAudio.Stop(m_dialogAudioSource, 0f);
				m_dialogAudioSource = null;
			}
			// Ends once the source is null (after a skip) or has stopped while the window has
			// focus.
			if(m_dialogAudioSource == null || (m_dialogAudioSource.isPlaying == false && m_hasFocus))
			{
				finished = true;
			}
		}
	}

	private Coroutine FadeGuiControls(float target, float time)
	{
		return StartCoroutine(CoroutineFadeGuiControls(target, time));
	}

	private IEnumerator CoroutineFadeGuiControls(float target, float time)
	{
		// Starts from the opposite of the target, so fading in always begins at 0 and fading out
		// at 1, whatever the current colours are.
		float alpha = 1.0f - target;

		// Images and texts are gathered once at the start, so children added during the fade are
		// not changed.
		var images = m_guiControls.GetComponentsInChildren<Image>();
		var texts = m_guiControls.GetComponentsInChildren<Text>();

		float timer = 0;

		while(timer < time)
		{
			// A step of deltaTime / time reaches the target after about time seconds. Example: 0.5
			// s at 60 fps moves about 0.033 per frame.
			alpha = Mathf.MoveTowards(alpha, target, Time.deltaTime / time);

			foreach(var image in images)
			{
				image.color = image.color.WithAlpha(alpha);
			}

			foreach(var text in texts)
			{
				text.color = text.color.WithAlpha(alpha);
			}

			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}
	}
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Private functions
	// ----------------------------------------------------------------------------
	private void StartCutscene(bool allowMovement = false)
	{
		// Blocks every Msg handler; movement also stops unless allowMovement is true.
		m_inCutscene = true;
		if(allowMovement == false) 
		{
			SetMoveEnabled(false);
		}
	}

	private void EndCutscene()
	{
		m_inCutscene = false;
		// Movement is re-enabled here whatever the sequence set earlier.
		SetMoveEnabled(true);
	}

	/// <summary>
	/// Read through GetMoveEnabled; Update uses it to gate the Return and H keys.
	/// </summary>
	private void SetMoveEnabled(bool canMove) { m_moveEnabled = canMove; }

	private void SetState(eState state)
	{
		m_state = state;
	}
	// ----------------------------------------------------------------------------
}
