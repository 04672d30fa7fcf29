using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class CrossPromotionTests
{
	readonly ITestOutputHelper log;
	public CrossPromotionTests(ITestOutputHelper l) { log = l; }

	[Fact]
	public void Scratch()
	{
		TextWriter old = Console.Out; StringWriter o = new StringWriter(); Console.SetOut(o);
		var sb = new System.Text.StringBuilder();
		try {
		Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "cpx-" + Guid.NewGuid());
		Game.Start("scene_010_Splash");
		for (int i = 0; i < 12; i++) { Host.Run(0.5f); sb.AppendLine("t " + Time.time + " " + Host.Objects().First(g => g.name=="mc_splashBanner").GetComponent<FlashMovieClip>().curPlayingSequenceName); }
		Game.Command("click 72 717"); Game.Command("wait 0.6");
		foreach (GameObject g in Host.Objects()) {
			var p = g.transform.position; var tm = g.GetComponent<TextMesh>();
			sb.AppendLine(g.name + " act=" + g.activeInHierarchy + " pos=" + p.x + "," + p.y + "," + p.z + " sc=" + g.transform.localScale.x + "," + g.transform.localScale.y + "," + g.transform.localScale.z + (tm ? " text=[" + tm.text.Replace("\n","|") + "]" : "") + (g.renderer ? " h=" + g.renderer.bounds.size.y + " tex=" + (g.renderer.material.mainTexture == null ? "null" : g.renderer.material.mainTexture.width.ToString()): ""));
		}
		} finally { Console.SetOut(old); }
		log.WriteLine(o.ToString()); log.WriteLine(sb.ToString());
	}
}
