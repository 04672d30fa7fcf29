/*
 * Plays an animation on this object's own clip when a press raycasts onto it. It can also play a
 * click sound and resume a named sequence once the animation ends. Update polls input and also
 * stops a looping click sound once the clip that started it stops playing.
 */
using UnityEngine;
#pragma warning disable 219

public class PlayAnimOnClick : MonoBehaviour
{
	public string				anim_frame;
	public string				override_frame;
	public string				resume_loop_frame;
	
	public AudioSource			sndClick;
	
	private FlashMovieClip		mc_resume_clip;
	private FlashMovieClip 		mcStopSoundWhenThisClipStops;
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------	
	private void OnAnimDone(TubeEvent ev)
	{
		mc_resume_clip.play(resume_loop_frame, true);
		
		if (sndClick && sndClick.loop)
		{
			sndClick.Stop();
		}	
	}
	
	//--------------------------------------------------------------
	// 
	//--------------------------------------------------------------	
	void Update()
	{
		if (mcStopSoundWhenThisClipStops != null && !mcStopSoundWhenThisClipStops.isPlaying)
		{
			mcStopSoundWhenThisClipStops = null;
			sndClick.Stop();
		}	
		
		// Poll mouse input
		//
		
		int numInputs = Utils.GetNumInputPoints();
		for( int i = 0; i < numInputs; ++i )
		{	
			if( Utils.GetInputPointDown(i) )
			{
				Vector2 pt = Utils.GetInputPoint(i);
				Ray ray = Camera.main.ScreenPointToRay(pt);
				RaycastHit hit = new RaycastHit();
				if( Physics.Raycast(ray, out hit) )
				{
					if( hit.collider.gameObject == this.gameObject )
					{
						FlashMovieClip fmc = hit.collider.gameObject.GetComponent<FlashMovieClip>();
						// A clip that is already playing restarts only when it is on
						// override_frame, so only that sequence can be cut short by a click.
						if (!fmc.isPlaying || override_frame == fmc.curPlayingSequenceName)
						{
							if (anim_frame == string.Empty)
							{
								fmc.play(0);
							}
							else
							{
								fmc.play(anim_frame);
							}
							
							if (sndClick )
							{
								sndClick.Play();
								if (sndClick.loop)
								{
									mcStopSoundWhenThisClipStops = fmc;
								}
							}
							
							// The resume needs both names: the callback fires when anim_frame
							// finishes and then replays resume_loop_frame on the same clip.
							if (resume_loop_frame != string.Empty && anim_frame != string.Empty)
							{
								fmc.addAnimationFinishCallback(anim_frame, OnAnimDone);
								
								mc_resume_clip = fmc;
							}
						}
					}
				}
			}
		}		
	}
}
