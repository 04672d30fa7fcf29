/*
 * Runs a small arithmetic quiz that must be answered before an unlock goes through. requestUnlock
 * shows a random sum, difference or product whose answer lies between 0 and 9. Each tap cycles the
 * shown answer from 0 to 9 and restarts a 4-second timer. When the timer runs out, Update sends
 * onRequestedUnlockGranted upward if the shown answer is right, otherwise onUnlockClose, and then
 * hides the quiz. waitInit waits for the parent clip to stop, captures the answer text's original
 * scale and rotation once, then starts the startScale animation.
 */
using UnityEngine;
using System.Collections;

public class unlockScreen : MonoBehaviour {

	
	public GameObject textAnswer;
	public GameObject textQuestion;
	public GameObject btnAnswer;
	public GameObject btnClose;
	
	
	public bool overrideQuiz = false;
	
	Vector3 posTextCenter;
	float posOffset = 160f;
	bool firstInit = true;
	
	/// <summary>
	/// Correct result of the current question, always between 0 and 9.
	/// </summary>
	int answer;
	/// <summary>
	/// Value the player has cycled to; it is kept between requests and not reset.
	/// </summary>
	int currentAnswer;
	bool quizActive = false;
	
	
	
	float origScaleX;
	float origScaleY;
	Quaternion origRotation;
	bool answerClicked = false;
	
	/// <summary>
	/// Start of the current answer window; each tap restarts it.
	/// </summary>
	float acceptingStartTime;
	
	
	void Awake(){
	}
	
	// Use this for initialization
	void Start () {
		
		btnClose.SetActive(false);
			
	}
	
	
	
	// Update is called once per frame
	void Update () {
		if(quizActive){
			// With overrideQuiz the delay is zero and both values are 0, so the unlock is granted
			// on the next frame.
			if((Time.time - acceptingStartTime) > (overrideQuiz?0f:4f)){
				if(currentAnswer == answer){
					SendMessageUpwards("onRequestedUnlockGranted");
				}else{
					SendMessageUpwards("onUnlockClose");
				}
				onUnlockClose();
			}
		}
	}
	
	void onAnswerClicked(){
		
		gameObject.SendMessageUpwards("onPlaySoundBtn1");
		
		
		acceptingStartTime = Time.time;
		
		currentAnswer++;
		if(currentAnswer == 10){
			currentAnswer = 0;
		}
		setText(textAnswer, currentAnswer);
		
		// Scale and rotation are restored only once waitInit has captured the original values.
		if(!firstInit){
			textAnswer.transform.localScale = new Vector3(origScaleX, origScaleY);
			textAnswer.transform.localRotation = origRotation;
		}
	
		iTween.Stop();
		answerClicked = true;
	
		StopCoroutine("startScale");
		StartCoroutine("startScale");
	}
	
	/// <summary>
	/// Half a second after a tap, waits another half second; with no tap yet, it wobbles the answer
	/// for 1.5 seconds instead. Either way it then shrinks the answer over 2 seconds. Taps stop and
	/// restart this coroutine.
	/// </summary>
	IEnumerator startScale(){
		if(!firstInit){
			textAnswer.transform.localScale = new Vector3(origScaleX, origScaleY);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		if(!answerClicked){
			iTween.PunchRotation(textAnswer, iTween.Hash("z", 100f, "time", 1.5f));
			yield return new WaitForSeconds(1.5f);
		}else{
			yield return new WaitForSeconds(0.5f);
		}
		iTween.ScaleBy(textAnswer, iTween.Hash("x", 0.5f, "y", 0.5f, "time", 2f));
	}
	
	void onUnlockClose(){
		textAnswer.SetActive(false);
		textQuestion.SetActive(false);
		btnAnswer.SetActive(false);
		btnClose.SetActive(false);
		
		textAnswer.transform.localScale = new Vector3(origScaleX, origScaleY);
		
		
		iTween.Stop();
		StopCoroutine("startScale");
		
		quizActive = false;
	}
	
	public void requestUnlock(){
		
		// Skips the question completely; Update grants the unlock once the zero delay has passed.
		if(overrideQuiz){
			currentAnswer = 0;
			answer = 0;
			acceptingStartTime = Time.time;
			quizActive = true;
			return;
		}
		
		answerClicked = false;
		
		int sign = 0;
		int a = 0;
		int b = 0;
		string operatorStr = string.Empty;
		string result = string.Empty;
		
		textAnswer.SetActive(true);
		
		if(!firstInit){
			textAnswer.transform.localScale = new Vector3(origScaleX, origScaleY);
		}
		
		// Random.Range on ints excludes its upper bound, so every answer lies between 0 and 9.
		// Addition keeps b at or below 9 - a, and subtraction keeps b at or below a. For
		// multiplication, a of 0 forces b to 0, and a of 1, 2, 3 or 4 caps b at 9, 4, 3 or 2. The
		// loop redraws until the answer differs from currentAnswer, so the value already shown is
		// never correct.
		while(true){
			sign = Random.Range(0, 3);
			int tempMul = 0;
			switch(sign){
			case 0: //+
				operatorStr = " + ";
				a = Random.Range(0, 10);
				b = Random.Range(0, 10-a);
				answer = a + b;
				break;
			case 1: //-
				operatorStr = " - ";
				a = Random.Range(0, 10);
				b = Random.Range(0, a+1);
				answer = a - b;
				break;
			case 2: //X
				operatorStr = " * ";
				a = Random.Range(0, 5);
				if(a >= 1) tempMul = 9;
				if(a >= 2) tempMul = 4;
				if(a >= 3) tempMul = 3;
				if(a >= 4) tempMul = 2;
				b = Random.Range(0, tempMul+1);
				answer = a * b;
				break;
			}
			
			if(currentAnswer != answer){
				break;
			}
		}
		
		textQuestion.SetActive(true);
		btnAnswer.SetActive(true);
		btnClose.SetActive(true);
		result = a + operatorStr + b + " ?";
		TextMesh txt = textQuestion.GetComponent("TextMesh") as TextMesh;
		txt.text = result;
		
		acceptingStartTime = Time.time;
		
		StartCoroutine("waitInit");
		
		quizActive = true;
		
	}
	
	void setText(GameObject gob, int num){
		TextMesh txt = gob.GetComponent("TextMesh") as TextMesh;
		if(!txt){
			return;
		}
		txt.text = num.ToString();
		
	}
	
	
	IEnumerator waitInit(){
		FlashMovieClip mcParent = transform.parent.GetComponent("FlashMovieClip") as FlashMovieClip;
		while(mcParent.isPlaying){
			yield return null;
		}
		if(firstInit){
			posTextCenter = new Vector3(textAnswer.transform.position.x, textAnswer.transform.position.y, textAnswer.transform.position.z);
			origScaleX = textAnswer.transform.localScale.x;
			origScaleY = textAnswer.transform.localScale.y;
			origRotation = textAnswer.transform.localRotation;
			init();
		}
		StartCoroutine("startScale");
		firstInit = false;
	}
	
	void init(){
		Color c = new Color(0.3125f, 0.586f, 0.215f, 1f);
	
		textAnswer.GetComponent("TextMesh").renderer.material.color = c;
		textQuestion.GetComponent("TextMesh").renderer.material.color = c;
		
		
		textAnswer.transform.position = posTextCenter;
	}
}
