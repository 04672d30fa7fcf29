/*
 * Parses a JSON timeline of named sequences into per-frame sprite lists the first time any entry
 * point needs them, then each frame builds meshes for the registered movieclips. readData parses
 * once and keeps the result in sequences, and every public method calls it first, doing nothing
 * while timeline is unset. Update gives a sequence to each clip that still lacks one. LateUpdate
 * draws each ownMesh clip into its own object and collects the other clips, except includeInParent
 * ones, into one mesh on this object. Sprites that name a subsequence are linked only after every
 * sequence is read, and drawing recurses into them through composed 2D matrices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

public class FlashAnimationManager : TPSpriteManager
{
    public class FlashAnimationFrame
    {
        public string label = string.Empty;
        public TPSprite[] sprites;
    }

    public class FlashAnimationSequence
    {
        public string name;
        public FlashAnimationFrame[] frames;
        public int curFrame; // the frame shown where no movieclip plays this sequence

        public FlashAnimationFrame getAnimFrame(int frame)
        {
            // Clamps the index to the valid range, so with 3 frames frame 5 gives frames[2] and -1
            // gives frames[0]; readData always makes at least one frame, so this cannot be empty
            // for parsed sequences.
            return frames[System.Math.Max(0, System.Math.Min(frame, frames.Length - 1))];
        }
        public void setFrame(int frame)
        {
            curFrame = frame;
        }
    }

    public TextAsset timeline;
    /// <summary>
    /// Stays null until readData succeeds and is never reset, so assigning a different timeline
    /// afterwards changes nothing.
    /// </summary>
    private Dictionary<string, FlashAnimationSequence> sequences;
    private List<FlashMovieClip> movieclips = new List<FlashMovieClip>();

    void Update()
    {
        if (!readData())
            return;
        // A copy is iterated, so a call that adds to movieclips cannot break the loop.
        foreach (FlashMovieClip mc in movieclips.ToArray())
        {
            // Destroyed clips compare equal to null in Unity; clips registered before the timeline
            // was readable, or whose name matched no sequence, are retried here every frame.
            if (mc != null && mc.myseq == null)
                mc.setMySequence(getSequence(mc.movieclipname));
        }
    }
    void LateUpdate()
    {
        refreshMeshes();
    }

    /// <summary>
    /// Gives null when the timeline cannot be read or no sequence has this name.
    /// </summary>
    public FlashAnimationSequence getSequence(string name)
    {
        FlashAnimationSequence seq = null;
        if (readData())
            sequences.TryGetValue(name, out seq);
        return seq;
    }
    public void registerMovieClip(FlashMovieClip mc)
    {
        if (!movieclips.Contains(mc))
            movieclips.Add(mc);
        // Registering twice does not duplicate the entry; if the data cannot be read yet, Update
        // assigns the sequence later.
        if (readData())
            mc.setMySequence(getSequence(mc.movieclipname));
    }

    private static float num(IDictionary d, string key, float def)
    {
        // A missing key gives def; Convert.ToSingle accepts either numeric type MiniJSON produces,
        // integer or floating.
        return d.Contains(key) ? System.Convert.ToSingle(d[key]) : def;
    }
    private bool readData()
    {
        if (sequences != null)
            return true;
        if (timeline == null)
            return false;
        // Atlas data is refreshed first so the getSpriteInfo lookups below can resolve sprite
        // names.
        refreshAtlasData();
        sequences = new Dictionary<string, FlashAnimationSequence>();
        // Subsequence names are collected and resolved after the loop, because a sprite may name a
        // sequence that appears later in the JSON.
        Dictionary<TPSprite, string> subs = new Dictionary<TPSprite, string>();
        IDictionary seqs = (IDictionary)((IDictionary)Json.Deserialize(timeline.text))["sequences"];
        foreach (string name in seqs.Keys)
        {
            IDictionary sd = (IDictionary)seqs[name];
            // A missing, zero or negative frames value still gives one frame.
            List<TPSprite>[] lists = new List<TPSprite>[System.Math.Max(1, (int)num(sd, "frames", 1))];
            for (int i = 0; i < lists.Length; i++)
                lists[i] = new List<TPSprite>();
            if (sd.Contains("sprites"))
            {
                foreach (IDictionary sp in (IList)sd["sprites"])
                {
                    TPSprite s = new TPSprite();
                    s.instanceName = sp.Contains("instanceName") ? (string)sp["instanceName"] : string.Empty;
                    s.position = new Vector2(num(sp, "x", 0), num(sp, "y", 0));
                    s.rotation = num(sp, "rotation", 0);
                    s.scale = new Vector2(num(sp, "scaleX", 1), num(sp, "scaleY", 1));
                    s.skew = new Vector2(num(sp, "skewX", 0), num(sp, "skewY", 0));
                    s.z = (int)num(sp, "z", 0);
                    s.alpha = num(sp, "alpha", 1);
                    s.framespan = (int)num(sp, "framespan", 1);
                    if (sp.Contains("subsequence"))
                    {
                        subs[s] = (string)sp["subsequence"];
                    }
                    else
                    {
                        // Sprites without a subsequence need an infoName key; a name missing from
                        // the atlas only logs a warning and leaves info null.
                        s.infoName = makeNameValid((string)sp["infoName"]);
                        s.info = getSpriteInfo(s.infoName);
                        if (s.info == null)
                            Debug.LogWarning("FlashAnimationManager: no sprite " + s.infoName + " in the atlas");
                    }
                    int start = (int)num(sp, "frame", 0);
                    // The same TPSprite object goes into each frame it spans, clipped to the
                    // sequence: frame 2 with framespan 3 in a 4-frame sequence lands in frames 2
                    // and 3 only.
                    for (int f = System.Math.Max(0, start); f < start + s.framespan && f < lists.Length; f++)
                        lists[f].Add(s);
                }
            }
            FlashAnimationSequence seq = new FlashAnimationSequence();
            seq.name = name;
            seq.frames = new FlashAnimationFrame[lists.Length];
            for (int i = 0; i < lists.Length; i++)
            {
                seq.frames[i] = new FlashAnimationFrame();
                // OrderBy is stable, so sprites with equal z keep their JSON order.
                seq.frames[i].sprites = lists[i].OrderBy(s => s.z).ToArray();
            }
            // Label keys are frame numbers as strings; int.Parse throws on a non-numeric key, and
            // an out-of-range number puts the label on the first or last frame through
            // getAnimFrame's clamping.
            IDictionary labels = sd["labels"] as IDictionary;
            if (labels != null)
            {
                foreach (string f in labels.Keys)
                    seq.getAnimFrame(int.Parse(f)).label = (string)labels[f];
            }
            sequences[name] = seq;
        }
        foreach (KeyValuePair<TPSprite, string> sub in subs)
        {
            // An unknown name leaves that sprite's subsequence null.
            if (!sequences.TryGetValue(sub.Value, out sub.Key.subsequence))
                Debug.LogWarning("FlashAnimationManager: no sequence " + sub.Value);
        }
        return true;
    }

    public void refreshMeshes()
    {
        if (!readData())
            return;
        List<FlashMovieClip> shared = new List<FlashMovieClip>();
        // Drops destroyed clips before drawing.
        movieclips.RemoveAll(mc => mc == null);
        foreach (FlashMovieClip mc in movieclips)
        {
            // These clips are drawn only from inside their parent's queueSprites.
            if (mc.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent)
                continue;
            if (mc.meshGeneration != FlashMovieClip.eMeshGenerationType.ownMesh)
            {
                shared.Add(mc);
                continue;
            }
            if (!mc.gameObject.activeInHierarchy)
                continue;
            // Each ownMesh clip clears the shared sprite queue, is queued with no master
            // transform, and is written into its own object's mesh.
            clearAllSprites();
            queueMovieClip(mc, null, getIdentity(), 1);
            refreshMesh(mc.gameObject, ref mc.spritesAllocated);
        }
        if (shared.Count == 0)
            return;
        // All remaining clips share one queue and go into this manager's mesh, each queued
        // relative to its own transform.
        clearAllSprites();
        foreach (FlashMovieClip mc in shared)
        {
            if (mc.gameObject.activeInHierarchy)
                queueMovieClip(mc, mc.transform, getIdentity(), 1);
        }
        refreshMesh(gameObject, ref spritesAllocated);
    }
    private void queueMovieClip(FlashMovieClip mc, Transform master, float[] master2D, float alpha)
    {
        if (!mc.enabled || !mc.visible || mc.myseq == null)
            return;
        mc.spriteQueueInitiated();
        mc.disableAllDisableableSprites();
        // The cast drops any fractional part of curFrame before the clamped frame lookup.
        queueSprites(mc, mc.myseq.getAnimFrame((int)mc.curFrame).sprites, master, master2D, alpha * mc.alpha, mc.tint);
    }
    // mc is null for the sprites of a subsequence no movieclip plays
    private void queueSprites(FlashMovieClip mc, TPSprite[] sprites, Transform master, float[] master2D, float alpha, Color32 tint)
    {
        // Pass 0 queues sprites the clip does not mark as on top and pass 1 those it does, so
        // on-top sprites enter the list last; with no clip every sprite goes in pass 0.
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (TPSprite spr in sprites)
            {
                if ((mc != null && mc.isSpriteOnTop(spr)) != (pass == 1))
                    continue;
                if (spr.subsequence == null)
                {
                    TPSpriteWithTrans st = putSpriteInList(mc != null ? mc.spriteWasQueued(spr, master2D, master) : spr, master, master2D);
                    if (st != null)
                    {
                        st.masterAlpha = spr.alpha * alpha;
                        st.tint = tint;
                    }
                    continue;
                }
                // child movieclip: drawn through its sprite's matrix, then the parent's
                calculateTransform(spr);
                float[] m = matrixMult(master2D, spr.trans);
                // The translation from the matrix product is replaced by the sprite's origin put
                // through the master matrix.
                Vector2 pos = transformBy2DMatrix(new Vector2(spr.trans[4], spr.trans[5]), master2D);
                m[4] = pos.x;
                m[5] = pos.y;
                FlashMovieClip child = null;
                if (mc != null)
                {
                    // If several children play this subsequence, the last one found is used.
                    foreach (FlashMovieClip c in mc.getChildren())
                    {
                        if (c.myseq == spr.subsequence)
                            child = c;
                    }
                }
                // With no matching child the subsequence is drawn at its own curFrame without a
                // clip, if the parent allows it; a matching includeInParent child is drawn into
                // this mesh; any other match is skipped here.
                if (child == null && (mc == null || mc.includeChildMovieclips))
                    queueSprites(null, spr.subsequence.getAnimFrame(spr.subsequence.curFrame).sprites, master, m, alpha * spr.alpha, tint);
                else if (child != null && child.meshGeneration == FlashMovieClip.eMeshGenerationType.includeInParent && child.gameObject.activeInHierarchy)
                    queueMovieClip(child, master, m, alpha * spr.alpha);
            }
        }
    }

    public void refreshSpriteMesh(FlashSprite fsp)
    {
        if (!readData())
            return;
        // Uses the same shared queue as refreshMeshes and writes a mesh holding at most this one
        // sprite, with a fresh allocation count each call.
        clearAllSprites();
        TPSprite spr = new TPSprite();
        spr.instanceName = fsp.instanceName;
        spr.info = getSpriteInfo(fsp.spriteInfoName);
        if (spr.info != null)
            putSpriteInList(spr, null, getIdentity());
        int allocated = 0;
        refreshMesh(fsp.gameObject, ref allocated);
    }

    public void OnMovieClipSoundEvent(string name, FlashMovieClip mc)
    {
        // Looks for a child of this manager named after the sound event.
        Transform snd = transform.Find(name);
        if (snd != null && snd.GetComponent<AudioSource>() != null)
            snd.GetComponent<AudioSource>().Play();
        else
            Debug.LogWarning("FlashAnimationManager: no sound " + name + " for " + mc.name);
    }
}
