// Stand-in for the iTween tweening library: MoveTo, MoveBy, ScaleBy and PunchRotation tween the transform each frame with their ease, then send onComplete; Stop and StopByName end tweens.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Launch replaces any running tween of the same kind on the target, and Update sets the start
/// values on its first frame. Only time, name, easetype, oncomplete, oncompletetarget, position and
/// x, y, z are read in this stub, whereas iTween also honours keys such as delay, looptype and
/// oncompleteparams.
/// </summary>
public class iTween : MonoBehaviour
{
	/// <summary>
	/// This stub has only three ease types, while iTween's EaseType has many more, such as
	/// easeInQuad and spring.
	/// </summary>
	public enum EaseType { easeOutExpo, easeOutSine, linear }

	static List<iTween> tweens = new List<iTween>();

	string type, tweenName, onComplete;
	GameObject onCompleteTarget;
	EaseType ease;
	float time, elapsed, last;
	bool started;
	Vector3 amount, from, to;
	Quaternion startRotation;
	Hashtable args;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i].ToString().ToLower()] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "moveby"); }
	public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, "scale"); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, "punch"); }

	public static void Stop()
	{
		foreach (iTween t in tweens) End(t);
		tweens.Clear();
	}

	public static void StopByName(string name)
	{
		foreach (iTween t in tweens.ToArray()) if (t.tweenName == name) { End(t); tweens.Remove(t); }
	}

	static void End(iTween t)
	{
		if (!t) return;
		t.enabled = false;
		Destroy(t);
	}

	static void Launch(GameObject target, Hashtable args, string type)
	{
		foreach (iTween t in tweens.ToArray())
			if (!t || (t.gameObject == target && t.type == type)) { End(t); tweens.Remove(t); }
		iTween tw = target.AddComponent<iTween>();
		tw.type = type;
		tw.args = args;
		tw.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tw.tweenName = args["name"] as string;
		tw.onComplete = args["oncomplete"] as string;
		tw.onCompleteTarget = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
		object e = args["easetype"];
		tw.ease = e == null ? EaseType.easeOutExpo : e is EaseType ? (EaseType)e : (EaseType)Enum.Parse(typeof(EaseType), e.ToString());
		tweens.Add(tw);
	}

	float Arg(string key, float def)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : def;
	}

	void Begin()
	{
		started = true;
		float d = type == "scale" ? 1f : 0f;
		amount = new Vector3(Arg("x", d), Arg("y", d), Arg("z", d));
		if (type == "move")
		{
			from = transform.position;
			Vector3 p = args.ContainsKey("position") ? (Vector3)args["position"] : from;
			to = new Vector3(Arg("x", p.x), Arg("y", p.y), Arg("z", p.z));
		}
		if (type == "scale")
		{
			from = transform.localScale;
			to = new Vector3(from.x * amount.x, from.y * amount.y, from.z * amount.z);
		}
		startRotation = transform.localRotation;
	}

	float Ease(float t)
	{
		if (ease == EaseType.linear) return t;
		if (ease == EaseType.easeOutSine) return (float)Math.Sin(t * Math.PI / 2);
		return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
	}

	static float Punch(float t)
	{
		if (t <= 0f || t >= 1f) return 0f;
		return (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / 0.3));
	}

	void Update()
	{
		if (!started) Begin();
		elapsed += Time.deltaTime;
		float t = time <= 0f ? 1f : Math.Min(elapsed / time, 1f);
		if (type == "moveby")
		{
			float e = Ease(t);
			transform.position = transform.position + amount * (e - last);
			last = e;
		}
		else if (type == "punch")
		{
			transform.localRotation = startRotation;
			transform.Rotate(amount * Punch(t));
		}
		else
		{
			Vector3 v = from + (to - from) * Ease(t);
			if (type == "move") transform.position = v; else transform.localScale = v;
		}
		if (t < 1f) return;
		tweens.Remove(this);
		End(this);
		if (onComplete != null && onCompleteTarget) onCompleteTarget.SendMessage(onComplete, null, SendMessageOptions.DontRequireReceiver);
	}
}
