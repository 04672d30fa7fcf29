/*
 * Runs a two-round boat-building choice. After the intro cut, the front blocks enter and float,
 * and the player taps one of them in round 0. The other blocks are hidden, and the chosen one
 * plays its click animation. Then the back blocks enter and the player picks one of them in round
 * 1. The two picks combine into Main.boatType before the sail scene loads. While mcCurrentBlock is
 * set, no new tap is accepted.
 */
using System.Linq;
using UnityEngine;

public class BuildBoat : MonoBehaviour
{
	public FlashMovieClip mcAnim;

	public FlashMovieClip mcBoat;

	public FlashMovieClip[] mcBackBlocks;
	public FlashMovieClip[] mcFrontBlocks;

	public Transform[] pivotTargets;

	public AudioSource sndMusic;
	public AudioSource sndAmbience;
	public AudioSource sndClick;

	FlashMovieClip mcCurrentBlock;

	bool isDragging;
	float dragTimer;

	int round;
	/// <summary>
	/// Chosen block index per round, front in slot 0 and back in slot 1; -1 means nothing chosen
	/// yet.
	/// </summary>
	int[] bestSnapIdx = new int[2];

	Vector3 clickPos;
	Vector3 clipPosOrig;

	float sndTargetVolume;
	float sndTimer;

	void Start()
	{
		// When the scene starts without the shared Main object, it loads the splash loader
		// additively and records this scene as the current one.
		if (Main.main == null)
		{
			Application.LoadLevelAdditive("scene_000_SplashLoader");

			Main.currentScene = "Scene_020_BuildBoat";
		}

		ELNERENAnalytics.LogEvent("Scene_020_BuildBoat");
		PlayerPrefs.SetInt("scene_020_BuildBoat", 1);
		PlayerPrefs.Save();

		// Note: Play the cut sequence animation...
		mcAnim.play("intro_cut", false, false);
		mcAnim.addAnimationFinishCallback("intro_cut", OnIntroAnimComplete);

		// Clear out all front/back blocks...
		foreach (FlashMovieClip mc in mcBackBlocks) mc.gameObject.SetActive(false);
		foreach (FlashMovieClip mc in mcFrontBlocks) mc.gameObject.SetActive(false);

		isDragging = false;

		round = 0;

		// Start music...
		sndMusic.PlayDelayed(0.25f);
		Main.sndCurrentMusic = sndMusic;
	}

	void OnIntroAnimComplete(TubeEvent te)
	{
		Debug.Log("Intro cut-scene done, enter front blocks...");

		foreach (FlashMovieClip mc in mcFrontBlocks)
		{
			mc.gameObject.SetActive(true);
			mc.play("enter", false, false);
			mc.addAnimationFinishCallback("enter", OnEnterAnimComplete);

			round = 0;
			bestSnapIdx[0] = -1;
		}
		mcCurrentBlock = null;

		sndAmbience.Play();
	}

	/// <summary>
	/// Called once per entering block. Each call restarts the float loop on the whole round, and it
	/// is ignored once a block has been picked.
	/// </summary>
	void OnEnterAnimComplete(TubeEvent te)
	{
		if (mcCurrentBlock != null) return; // NOTE: avoids a weird stuttery edge case
		if (round == 0)
		{
			foreach (FlashMovieClip mc in mcFrontBlocks)
			{
				mc.play("float", true, false);
			}
		}
		else
		{
			foreach (FlashMovieClip mc in mcBackBlocks)
			{
				mc.play("float", true, false);
			}
		}
	}

	void OnClickAnimComplete(TubeEvent te)
	{
		// Stops the chosen block from being hit again once it has played its click animation.
		mcCurrentBlock.GetComponent<BoxCollider>().enabled = false;

		if (mcFrontBlocks.Contains(mcCurrentBlock))
		{
			Debug.Log("Front block done, enter back blocks...");

			foreach (FlashMovieClip mc in mcBackBlocks)
			{
				mc.gameObject.SetActive(true);
				mc.play("enter", false, false);
				mc.addAnimationFinishCallback("enter", OnEnterAnimComplete);

				round = 1;
				bestSnapIdx[1] = -1;
			}
		}
		else
		{
			Debug.Log("Back block done, boat ready to sail...");

			// Maps the two picks to 0 to 3. Example: front index 1 and back index 0 give 1 * 2 + 0
			// = 2.
			Main.boatType = bestSnapIdx[0] * 2 + bestSnapIdx[1];

			Main.main.JumpToScene("scene_030_SailBoat", sndMusic);
		}

		// Clearing the current block lets Update accept taps again for the next round.
		mcCurrentBlock = null;
	}

	void DoClickAnim(FlashMovieClip clip, bool play_anim)
	{
		bestSnapIdx[round] = -1;

		sndClick.Play();

		// Clear away all other blocks in round...
		if (mcFrontBlocks.Contains(clip))
		{
			// Only the first two blocks of each array are checked or hidden; the chosen one keeps
			// its index in bestSnapIdx.
			for (int i = 0; i < 2; ++i)
			{
				FlashMovieClip mc = mcFrontBlocks[i];
				if (mc == clip)
				{
					bestSnapIdx[round] = i;
					continue;
				}

				mc.gameObject.SetActive(false);
			}
		}
		else
		{
			for (int i = 0; i < 2; ++i)
			{
				FlashMovieClip mc = mcBackBlocks[i];
				if (mc == clip)
				{
					bestSnapIdx[round] = i;
					continue;
				}

				mc.gameObject.SetActive(false);
			}
		}

		mcCurrentBlock = clip;

		if (play_anim)
		{
			clip.play("click", false, false);
			clip.addAnimationFinishCallback("click", OnClickAnimComplete);
		}
		else
		{
			// Without the animation, the round finishes at once, as if the click animation had
			// just ended.
			OnClickAnimComplete(null);
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Main.main.JumpToScene("scene_010_Splash", null);
		}

		if (!mcCurrentBlock)
		{
			int num_pts = Utils.GetNumInputPoints();

			for (int i = 0; i < num_pts; ++i)
			{
				if (Utils.GetInputPointDown(i))
				{
					Vector2 pt = Utils.GetInputPoint(i);
					Ray ray = Camera.main.ScreenPointToRay(pt);
					RaycastHit hit_info;

					if (Physics.Raycast(ray, out hit_info))
					{
						Debug.Log(hit_info.collider.name + " is hit.");
						// NOTE: We have to use gameObject here and not collider...
						FlashMovieClip clip = hit_info.collider.gameObject.GetComponent<FlashMovieClip>();
						// Only blocks of the current round respond; taps on other colliders are
						// ignored.
						if ((round == 0 && mcFrontBlocks.Contains(clip)) ||
						    (round == 1 && mcBackBlocks.Contains(clip)))
						{
							DoClickAnim(clip, true);
							mcCurrentBlock = clip;
						}
					}
				}
			}
		}
	}
}
