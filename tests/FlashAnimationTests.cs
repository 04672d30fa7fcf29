/*
 * Tests the Flash animation engine apart from any level. Each test builds a FlashAnimationManager
 * from an inline atlas and timeline in JSON, and adds FlashMovieClips the way a scene would. It
 * then steps the engine with Host.Run or Host.Frame and reads back the quad vertices of the
 * generated mesh, plus the clip's state. The box sprite is 20×10 and centred, so an untransformed
 * quad's first vertex is (-10, 5), with y pointing up.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class FlashAnimationTests : GameTest
{
    // One 20x10 sprite "box"; ' stands for "
    const string Atlas = "{'frames':{'box':{'frame':{'x':0,'y':0,'w':20,'h':10},'spriteSourceSize':{'x':0,'y':0,'w':20,'h':10},'sourceSize':{'w':20,'h':10},'rotated':false}},'meta':{'size':{'w':64,'h':64}}}";
    /// <summary>
    /// In "anim", only the labels "intro" and "idle" become sequences; "event_hit" at frame 5 and
    /// "sound_moo" at frame 7 act as triggers. "shapes" shows the same sprite moved, rotated and
    /// skewed over three frames. "parent" holds box "a" for 10 frames and the "child" subsequence
    /// for frames 0 to 4.
    /// </summary>
    const string Timeline = "{'sequences':{"
        + "'anim':{'frames':20,'labels':{'0':'intro','5':'event_hit','7':'sound_moo','10':'idle'},'sprites':[{'frame':0,'framespan':20,'infoName':'box','instanceName':'body'}]},"
        + "'shapes':{'frames':3,'labels':{'0':'a','1':'event','2':'c'},'sprites':[{'frame':0,'infoName':'box','instanceName':'body','x':100,'y':50,'alpha':0.5},"
        + "{'frame':1,'infoName':'box','instanceName':'body','rotation':90},{'frame':2,'infoName':'box','instanceName':'body','skewX':30}]},"
        + "'parent':{'frames':10,'sprites':[{'frame':0,'framespan':10,'infoName':'box','instanceName':'a'},"
        + "{'frame':0,'framespan':5,'subsequence':'child','instanceName':'child','x':100,'scaleX':2,'z':-1}]},"
        + "'child':{'frames':2,'sprites':[{'frame':0,'framespan':2,'infoName':'box','instanceName':'dot'}]}}}";

    /// <summary>
    /// The JSON is written with single quotes inside the C# strings; they become double quotes
    /// here.
    /// </summary>
    static TextAsset Text(string json) { return new TextAsset(json.Replace('\'', '"')); }

    static FlashAnimationManager Manager(bool withTimeline = true)
    {
        GameObject go = new GameObject("flash");
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        FlashAnimationManager m = go.AddComponent<FlashAnimationManager>();
        m.atlas = Text(Atlas);
        if (withTimeline)
            m.timeline = Text(Timeline);
        return m;
    }

    // As a scene's clip: its fields are set before it wakes; a child is drawn inside its parent
    static FlashMovieClip Clip(FlashAnimationManager m, string name, FlashMovieClip parent = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        FlashMovieClip mc = go.AddComponent<FlashMovieClip>();
        mc.mother = m;
        mc.movieclipname = mc.instanceName = name;
        if (parent != null)
        {
            go.transform.parent = parent.transform;
            mc.mcparent = parent;
            // With includeInParent, the child's quads go into the parent's mesh rather than its
            // own.
            mc.meshGeneration = FlashMovieClip.eMeshGenerationType.includeInParent;
        }
        go.SetActive(true);
        return mc;
    }

    // The vertices of the quads the mesh draws (unused ones have zeroed triangles)
    static Vector3[] Drawn(Component c)
    {
        Mesh m = c.GetComponent<MeshFilter>().sharedMesh;
        int[] t = m.triangles;
        Vector3[] v = m.vertices;
        List<Vector3> l = new List<Vector3>();
        // Quad k owns vertices 4k to 4k+3 and triangle entries 6k to 6k+5.
        for (int k = 0; 6 * k < t.Length; k++)
            if (t[6 * k + 1] != 0)
                l.AddRange(new[] { v[4 * k], v[4 * k + 1], v[4 * k + 2], v[4 * k + 3] });
        return l.ToArray();
    }

    static void Near(float x, float y, Vector3 v)
    {
        Assert.Equal(x, v.x, 0.01f);
        Assert.Equal(y, v.y, 0.01f);
    }

    [Fact]
    public void ClipPlaysLabelledSequenceAndCallsFinish()
    {
        Host.Reset();
        FlashMovieClip mc = Clip(Manager(), "anim");
        bool done = false;
        mc.play("intro");
        mc.addAnimationFinishCallback("intro", e => done = true);
        Host.Run(0.2f);
        Assert.False(done);
        // Four vertices means exactly one box is drawn.
        Assert.Equal(4, Drawn(mc).Length);
        Host.Run(0.2f);
        Assert.True(done);
        Assert.False(mc.isPlaying);
        // "intro" covers frames 0 to 9 and stops on its last frame, just before "idle" at 10.
        Assert.Equal(9, mc.curFrame);
        mc.visible = false;
        Host.Frame();
        // An invisible clip emits no quads at all.
        Assert.Empty(Drawn(mc));
    }

    [Fact]
    public void LabelsBecomeSequences_LoopStopAndReturnToOrigin()
    {
        Host.Reset();
        FlashMovieClip mc = Clip(Manager(), "anim");
        // An unknown sequence name returns null rather than throwing.
        Assert.Null(mc.mother.getSequence("none"));
        Assert.Equal(new[] { "intro", "idle" }, mc.getAnimationSequenceList());
        mc.gotoAndStop("idle");
        Assert.Equal(10, mc.curFrame);
        Assert.Equal("idle", mc.currentFrameLabel);
        int origin = 0;
        mc.addFrameCallback(10, e => origin++);
        mc.play("idle", true);
        Host.Run(2);
        Assert.True(mc.isPlaying);
        Assert.InRange(mc.curFrame, 10, 19.99f);
        Assert.True(origin >= 5); // each pass of the loop shows its first frame again
        // The third argument sends the clip back to its origin frame when the sequence ends, so it
        // comes to rest on frame 0, not 9.
        mc.play("intro", false, true);
        Host.Run(1);
        Assert.False(mc.isPlaying);
        Assert.Equal(0, mc.curFrame);
        mc.play("idle");
        Host.Run(1);
        Assert.False(mc.isPlaying);
        // Played without looping, "idle" stops on frame 19, the last frame of the timeline.
        Assert.Equal(19, mc.curFrame);
        mc.play(3);
        Assert.Equal(3, mc.curFrameInCurSequence); // a frame number plays no named range
    }

    [Fact]
    public void CommandsQueuedBeforeDataIsRead_AndFrameCallbacks()
    {
        Host.Reset();
        FlashAnimationManager m = Manager(false);
        FlashMovieClip mc = Clip(m, "anim");
        mc.play("idle", true);
        Host.Frame();
        // The play command was issued before the timeline existed; nothing plays yet, but the
        // command is kept.
        Assert.False(mc.isPlaying);
        m.timeline = Text(Timeline);
        Host.Frame();
        // Once the timeline is assigned, the next frame carries out the queued play.
        Assert.True(mc.isPlaying);
        Assert.Equal("idle", mc.curPlayingSequenceName);
        List<int> hits = new List<int>();
        mc.addFrameCallback(15, e => hits.Add(e.framenum));
        // Frame 2 of "idle" is absolute frame 12. Both callbacks fire in frame order, giving [12,
        // 15].
        mc.addFrameCallback("idle", 2, e => hits.Add(e.framenum));
        Host.Run(0.3f);
        Assert.Equal(new[] { 12, 15 }, hits);
        FlashMovieClip shapes = Clip(m, "shapes");
        int past = 0;
        shapes.addFrameCallback("event", 1, e => past++); // past its one-frame range: refused, not fired in "c"
        shapes.play(0);
        Host.Run(0.3f);
        Assert.Equal(0, past);
    }

    [Fact]
    public void TimelineEventAndSoundLabels()
    {
        Host.Reset();
        FlashAnimationManager m = Manager();
        GameObject moo = new GameObject("moo");
        moo.transform.parent = m.transform;
        AudioSource snd = moo.AddComponent<AudioSource>();
        FlashMovieClip mc = Clip(m, "anim");
        List<string> events = new List<string>();
        mc.onTimelineEvent += (name, clip) => events.Add(name);
        mc.play("intro");
        Host.Run(0.2f);
        // "event_hit" fires with its prefix removed, as "hit", by 0.2 s.
        Assert.Equal(new[] { "hit" }, events);
        Assert.False(snd.isPlaying);
        Host.Run(0.1f);
        // "sound_moo" at frame 7 plays the AudioSource on the manager's child "moo"; it is not yet
        // playing at 0.2 s and is playing by 0.3 s.
        Assert.True(snd.isPlaying);
        FlashMovieClip bare = Clip(m, "shapes"); // its label "event" alone names a range
        bare.onTimelineEvent += (name, clip) => events.Add(name);
        bare.play(0);
        Host.Run(0.3f);
        Assert.DoesNotContain("Exception", Out);
        Assert.Equal(new[] { "hit" }, events); // and fires no event
    }

    [Fact]
    public void ChildClipShownOnlyOnFramesThatHoldIt_AndPutOnTop()
    {
        Host.Reset();
        FlashMovieClip parent = Clip(Manager(), "parent");
        FlashMovieClip child = Clip(parent.mother, "child", parent);
        FlashMovieClip lone = Clip(parent.mother, "parent"); // no child clip: its subsequence is drawn at its own frame
        parent.gotoAndStop(2);
        Host.Frame();
        // The box scaled by 2 and moved to x 100 spans x 80 to 120, so its first vertex is (80,
        // 5).
        Near(80, 5, Drawn(lone)[0]);
        Assert.True(child.gameObject.activeSelf);
        Vector3[] v = Drawn(parent);
        Assert.Equal(8, v.Length);
        Near(80, 5, v[0]); // the child's box through its sprite (x 100, scaleX 2), first as its z is -1
        Near(-10, 5, v[4]);
        // After putOnTop the child's quad is drawn last, so it moves to vertex 4.
        child.putOnTop();
        Host.Frame();
        Near(80, 5, Drawn(parent)[4]);
        parent.gotoAndStop(7);
        Host.Frame();
        // Frame 7 is past the child's span of 0 to 4, so the child is deactivated and only box "a"
        // is drawn.
        Assert.False(child.gameObject.activeSelf);
        Assert.Equal(4, Drawn(parent).Length);
        FlashMovieClip fresh = Clip(parent.mother, "parent");
        Clip(parent.mother, "child", fresh);
        fresh.generateCompleteSubhiearcy(); // the child not yet listed is taken in, not made again
        Assert.Equal(1, fresh.transform.childCount);
    }

    [Fact]
    public void MeshOfMovedRotatedSkewedSprite_WithAlphaTintAndSharedMesh()
    {
        Host.Reset();
        FlashAnimationManager m = Manager();
        FlashMovieClip mc = Clip(m, "shapes");
        mc.alpha = 0.5f;
        mc.tint = new Color32(255, 0, 0, 255);
        Host.Frame();
        Vector3[] v = Drawn(mc);
        Near(90, 55, v[0]); // x 100, y 50 (up)
        Near(110, 45, v[3]);
        Color32 c = mc.GetComponent<MeshFilter>().sharedMesh.colors32[0];
        Assert.Equal(63, c.a); // 0.5 * 0.5
        // A red tint zeroes the green channel.
        Assert.Equal(0, c.g);
        mc.gotoAndStop(1);
        Host.Frame();
        Near(5, 10, Drawn(mc)[0]); // 90 degrees clockwise
        mc.gotoAndStop(2);
        Host.Frame();
        // The corner (-10, 5) goes to x = -10 + 5·sin 30 = -7.5 and y = 5·cos 30 ≈ 4.33.
        Near(-7.5f, 4.33f, Drawn(mc)[0]); // skewX 30
        FlashMovieClip shared = Clip(m, "shapes");
        shared.meshGeneration = FlashMovieClip.eMeshGenerationType.useSharedMesh;
        shared.transform.position = new Vector3(1000, 0, 0);
        Host.Frame();
        // A shared-mesh clip writes into the manager's mesh in world space: 1000 + 90 = 1090.
        Near(1090, 55, Drawn(m)[0]);
    }

    [Fact]
    public void BoundsOfTheCurrentFrame()
    {
        Host.Reset();
        FlashMovieClip mc = Clip(Manager(), "shapes");
        mc.transform.position = new Vector3(1000, 0, 0);
        Bounds b = mc.getBounds();
        // The centre is the world position plus the sprite's offset: (1000 + 100, 0 + 50).
        Near(1100, 50, b.center);
        Near(20, 10, b.size);
        mc.gotoAndStop(1);
        // Rotated 90 degrees, the 20×10 box measures 10×20.
        Near(10, 20, mc.getBounds().size);
    }

    [Fact]
    public void HookSpriteFollowsItsSprite_AndOnceFreedDrawsItsOwn()
    {
        Host.Reset();
        FlashMovieClip mc = Clip(Manager(), "shapes");
        FlashSprite hook = mc.createHookSprite("body");
        Host.Frame();
        // The hook sprite takes the "body" sprite's offset (100, 50) as its local position.
        Near(100, 50, hook.transform.localPosition);
        mc.freeSpriteInstance(hook);
        Host.Frame();
        Vector3[] v = Drawn(hook);
        Assert.Equal(4, v.Length);
        // Once freed, it draws its own untransformed box, whose first vertex is (-10, 5).
        Near(-10, 5, v[0]);
        FlashSprite again = mc.createHookSprite("body");
        mc.spriteChildren = new FlashSprite[] { null, again }; // an empty slot, as a scene's list may hold
        mc.destroyAllHookSprites();
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(again == null);
    }

    // A sprite taken out of the middle of the manager's list: the others keep their entries, a new one takes a free
    // entry, and the mesh draws only the active ones (20 fill the mesh; 19 leave its last quad empty).
    [Fact]
    public void RemovedSpriteFreesItsEntryAndIsNoLongerDrawn()
    {
        Host.Reset();
        FlashAnimationManager m = Manager();
        m.refreshAtlasData();
        // refreshMesh is private, so the test calls it through reflection.
        MethodInfo refresh = typeof(TPSpriteManager).GetMethod("refreshMesh", BindingFlags.NonPublic | BindingFlags.Instance);
        // There are 21 sprites spaced 100 apart on x; only the first 20 go into the list at first.
        TPSpriteManager.TPSprite[] s = new TPSpriteManager.TPSprite[21];
        TPSpriteManager.TPSpriteWithTrans[] e = new TPSpriteManager.TPSpriteWithTrans[20];
        for (int i = 0; i < 21; i++)
        {
            s[i] = new TPSpriteManager.TPSprite();
            s[i].info = m.getSpriteInfo("box");
            s[i].position = new Vector2(100 * i, 0);
            if (i < 20)
                e[i] = m.putSpriteInList(s[i], null, TPSpriteManager.getIdentity());
        }
        refresh.Invoke(m, new object[] { m.gameObject, 0 });
        Assert.Equal(80, Drawn(m).Length);
        m.removeSpriteFromList(s[5]);
        refresh.Invoke(m, new object[] { m.gameObject, 0 });
        Vector3[] v = Drawn(m);
        Assert.Equal(76, v.Length);
        // Sprite 5 is centred at x 500, so no vertex may fall between 480 and 520.
        Assert.DoesNotContain(v, p => p.x > 480 && p.x < 520);
        m.putSpriteInList(s[20], null, TPSpriteManager.getIdentity());
        // Sprite 19 keeps its entry; the new sprite took the entry freed by sprite 5.
        Assert.Same(s[19], e[19].sprite);
        refresh.Invoke(m, new object[] { m.gameObject, 0 });
        v = Drawn(m);
        Assert.Equal(80, v.Length);
        Assert.Contains(v, p => p.x > 1880 && p.x < 1920);
        // Both sprite 19 at x 1900 and the newly added sprite 20 at x 2000 are drawn.
        Assert.Contains(v, p => p.x > 1980 && p.x < 2020);
    }
}
