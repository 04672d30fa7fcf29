/*
 * Fills the scene with nbConf falling confetti clips. Awake uses the source clips first, then adds
 * clones of randomly chosen sources under the same parent, each with a random framerate from 5 to
 * 21. Every clip gets a downward speed and a random start position. Update keeps each clip looping
 * and moves it down by its own speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Confetti : MonoBehaviour
{
	public int nbConf = 100;
	public FlashMovieClip[] sources;

	public List<FlashMovieClip> allConf;

	/// <summary>
	/// One speed per clip, in the same order as allConf; Update reads both lists by the same index.
	/// </summary>
	public List<Vector3> speed;

	void Awake()
	{
		allConf = new List<FlashMovieClip>();
		speed = new List<Vector3>();

		for (int i = 0; i < nbConf; ++i)
		{
			FlashMovieClip conf = null;

			if (i < sources.Length)
			{
				allConf.Add(sources[i]);
				conf = sources[i];
			}
			else
			{
				int idx = Random.Range(0, sources.Length);

				GameObject conf_go = (GameObject) Instantiate(sources[idx].gameObject);
				conf = conf_go.GetComponent<FlashMovieClip>();

				conf.mcparent = null;

				conf.transform.parent = sources[idx].transform.parent;
				conf.framerate = Random.Range(5, 22);
			
				allConf.Add(conf);
			}

			// Update scales this by 1000 per second, so a speed of -0.2 moves a clip down 200
			// units a second.
			speed.Add(new Vector3(0.0f, Random.Range(-0.3f, -0.1f), 0.0f));

			conf.transform.localPosition = new Vector3(Random.Range(-500.0f, 500.0f), Random.Range(0.0f, 800.0f), 0.0f);
		}
	}

	void Start()
	{
	}

	public void Reset()
	{
		for (int i = 0; i < allConf.Count; ++i)
			{
				FlashMovieClip conf = allConf[i];
				// Starts clips no higher than 500, while Awake allows up to 800.
				conf.transform.localPosition = new Vector3(Random.Range(-500.0f, 500.0f), Random.Range(0.0f, 500.0f), 0.0f);
			}
	}

	void Update()
	{
		for (int i = 0; i < allConf.Count; ++i)
		{
			FlashMovieClip conf = allConf[i];
			if (!conf.isPlaying)
			{
				conf.play(string.Empty, true, false);
			}

			Vector3 sp = speed[i];
			conf.transform.position += sp * Time.deltaTime * 1000.0f;
		}
	}
}
