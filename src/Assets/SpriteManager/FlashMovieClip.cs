using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FlashMovieClip : FlashDisplayObject
{
    /// <summary>
    /// When true at startup, every clip autoplays regardless of its own autoPlay.
    /// </summary>
    public static bool autoPlayAllMovieclips = false;

    public FlashAnimationManager mother;
    public string movieclipname = "anim";

    // configuration
    public bool useOwnAnimation = true;
    public bool autoPlay;
    public int startupFrame = 1;
    public bool includeChildMovieclips = true;
    public bool autoEnableDisableMesh = true;

    public float framerate = 30;
    public float curFrame; // Note: This is calculated: startframe+curframe = cur master seq frame
    public FlashAnimationManager.FlashAnimationSequence myseq;
    [SerializeField] private List<FlashMovieClip> children = new List<FlashMovieClip>();

    public FlashSprite[] spriteChildren = new FlashSprite[0];

    public List<FlashDisplayObject> onTop = new List<FlashDisplayObject>();

    private List<FrameScript> framescripts = new List<FrameScript>();

    // 3D Controls
    public enum eMeshGenerationType
    {
        useSharedMesh,
        ownMeshInEditorOnly,
        ownMesh,
        includeInParent
    };
    public eMeshGenerationType meshGeneration = eMeshGenerationType.ownMesh;

    [System.NonSerialized]
    public bool resetTimelineOnEnable;
    public bool isPlaying;
    public bool loop;
    public bool returnToOriginOnPlayStop;
    private int playbackOrigin;
    private int playbackEnd;
    private MovieClipAnimationSequence curAnimationSequence;
    public float alpha = 1;
    public Color32 tint = new Color32(255, 255, 255, 255);
    public int depth;
    public string curPlayingSequenceName; // If empty then it has no named range
    public FlashMovieClip mcparent;
    public bool lockPosition = true;
    public bool lockRotation = true;
    public bool lockScale = true;
    public object userdata;
    public int spritesAllocated;

    private bool _visible = true;
    public FlashMovieClip displayInMovieclip;
    public bool visible
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;
        }
    }
    /// <summary>
    /// Requires myseq to be set.
    /// </summary>
    public int numFrames
    {
        get
        {
            return myseq.frames.Length;
        }
    }
    /// <summary>
    /// Position relative to the playing range. For curFrame 13.5 in a range starting at 10 this
    /// gives 3.5, and without a range it is curFrame unchanged.
    /// </summary>
    public float curFrameInCurSequence
    {
        get
        {
            float f = curFrame;
            if (curAnimationSequence == null)
                return f;

            return f - curAnimationSequence.startframe;
        }
    }
    /// <summary>
    /// Needs mcparent, because the on-top list lives on the parent.
    /// </summary>
    public void putOnTop()
    {
        if (mcparent == null)
        {
            Debug.LogWarning("Not possible now... need some kind of parent... must fix. sorry");
            return;
        }
        mcparent.setDisplayObjectOnTop(this);
    }
    public void restoreOriginalDepth()
    {
        if (mcparent == null)
        {
            Debug.LogWarning("Not possible now... need some kind of parent... must fix. sorry");
            return;
        }
        mcparent.setDisplayObjectOriginalDepth(this);
    }
    public FlashMovieClip[] getChildren()
    {
        return children.ToArray();
    }
    public string currentFrameLabel
    {
        get
        {
            if (myseq == null)
                return string.Empty;
            return myseq.getAnimFrame((int)curFrame).label;
        }
    }

    /// <summary>
    /// Records a call made before the sequence was resolved. Bools are kept in param2 and param3 as
    /// 1 or 0.
    /// </summary>
    private class CommandItem
    {
        public enum eCommandItemType
        {
            eGotoAndStop,
            ePlay
        }
        public eCommandItemType command;
        public string strParam1 = string.Empty;
        public string strParam2 = string.Empty;
        public float param1, param2, param3;
    }
    private List<CommandItem> queuedCommands = new List<CommandItem>();

    public delegate void FrameEventHandler(string eventname, FlashMovieClip flashMovie);
    public event FrameEventHandler onSoundEvent;
    public event FrameEventHandler onTimelineEvent;

    void Awake()
    {
        displayInMovieclip = null;
    }
    public FlashMovieClip getChildByName(string name)
    {
        foreach (FlashMovieClip fmc in children)
        {
            if (fmc.instanceName == name)
                return fmc;
        }
        return null;
    }

    private class FrameScript
    {
        public int framenum;
        public System.Action<TubeEvent> func;

    }
    /// <summary>
    /// The frame is an absolute timeline frame. Any number of callbacks may share one frame, and
    /// they run in the order added.
    /// </summary>
    public void addFrameCallback(int frame, System.Action<TubeEvent> func)
    {
        FrameScript fs = new FrameScript();
        fs.framenum = frame;
        fs.func = func;
        framescripts.Add(fs);
    }
    /// <summary>
    /// The frame is relative to the range start and may run from 0 to endFrame - startframe
    /// inclusive. For a range 10..19, frame 3 registers absolute frame 13.
    /// </summary>
    public void addFrameCallback(string sequenceName, int frame, System.Action<TubeEvent> func)
    {
        FrameScript fs = new FrameScript();
        MovieClipAnimationSequence seq = getAnimationSequence(sequenceName);

        if (seq == null)
        {
            Debug.LogError("addFrameScript sequenceName not found: " + sequenceName);
            return;
        }
        if (frame < 0 || frame > seq.endFrame - seq.startframe)
        {
            Debug.LogError("addFrameScript on " + sequenceName + " out of range: " + frame);
            return;
        }
        fs.framenum = seq.startframe + frame;
        fs.func = func;
        framescripts.Add(fs);
    }
    /// <summary>
    /// Registers on the range's last frame. It fires whenever the playhead lands there, not only at
    /// the end of this range's playback.
    /// </summary>
    public void addAnimationFinishCallback(string sequenceName,System.Action<TubeEvent> func) {
        FrameScript fs = new FrameScript();
        MovieClipAnimationSequence seq = getAnimationSequence(sequenceName);

        if (seq == null) {
            Debug.LogError("addAnimationFinishScript sequenceName not found: " + sequenceName);
            return;
        }
        fs.framenum = seq.endFrame;
        fs.func = func;
        framescripts.Add(fs);
    }
    /// <summary>
    /// Plays from the given frame to the timeline's last frame, once, and clears any named range.
    /// It does not queue, so the sequence must be resolvable.
    /// </summary>
    public void play(int startframe)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        playbackOrigin = startframe;
        playbackEnd = myseq.frames.Length - 1;
        curFrame = startframe;
        isPlaying = true;
        returnToOriginOnPlayStop = false;
        loop = false;

        curAnimationSequence = null;
        curPlayingSequenceName = string.Empty;
    }
    public void stop()
    {
        isPlaying = false;
    }
    /// <summary>
    /// Without a resolved sequence the call is queued. The booleans are stored as 1 or 0 and read
    /// back as &gt; 0.
    /// </summary>
    public void play(string sequenceName = "", bool _loop = false, bool _returnToOriginOnStop = false)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        if (myseq == null)
        {
            CommandItem ci = new CommandItem();
            ci.command = CommandItem.eCommandItemType.ePlay;
            ci.strParam1 = sequenceName;
            ci.param2 = (_loop ? 1 : 0);
            ci.param3 = (_returnToOriginOnStop ? 1 : 0);
            queuedCommands.Add(ci);
            print("Queued play command (" + sequenceName + " on mc: " + this.name + ") because it was not ready to do this. Will be done as soon as possible");
            return;
        }
        // Empty labels never become ranges, so the default empty name finds nothing unless a
        // user-generated range uses it.
        curAnimationSequence = getAnimationSequence(sequenceName);
        if (curAnimationSequence != null)
        {
            playbackOrigin = curAnimationSequence.startframe;
            playbackEnd = curAnimationSequence.endFrame;
            curFrame = playbackOrigin;
        }
        else
        {
            // An unknown name plays the whole timeline but leaves curFrame where it was.
            Debug.LogWarning("FlashMovieClip " + this.name + " RANGE NOT FOUND: >" + sequenceName + "< Will play entire range from frame " + curFrame);
            playbackOrigin = 0;
            playbackEnd = myseq.frames.Length - 1;
        }
        isPlaying = true;
        curPlayingSequenceName = sequenceName;
        returnToOriginOnPlayStop = _returnToOriginOnStop;
        loop = _loop;
    }
    /// <summary>
    /// Always queues, even when ready. For example, play("a") followed by playQueued("b") starts
    /// "b" when a non-looping "a" stops.
    /// </summary>
    public void playQueued(string sequenceName = "", bool _loop = false, bool _returnToOriginOnStop = false)
    {
        CommandItem ci = new CommandItem();
        ci.command = CommandItem.eCommandItemType.ePlay;
        ci.strParam1 = sequenceName;
        ci.param2 = (_loop ? 1 : 0);
        ci.param3 = (_returnToOriginOnStop ? 1 : 0);
        queuedCommands.Add(ci);
    }
    /// <summary>
    /// Pending commands are discarded. Playback already running is not affected.
    /// </summary>
    public void clearAnimQueue()
    {
        queuedCommands = new List<CommandItem>();
    }
    public void gotoAndStop(int frame)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        if (myseq == null)
        {
            CommandItem ci = new CommandItem();
            ci.command = CommandItem.eCommandItemType.eGotoAndStop;
            ci.param1 = frame;
            queuedCommands.Add(ci);
            return;
        }
        // Clamps to 0..frames.Length - 1, so frame -5 shows frame 0.
        curFrame = Mathf.Max(0, Mathf.Min(myseq.frames.Length - 1, frame));
        isPlaying = false;
        // Mesh refresh is only requested when this clip drives hooked sprites.
        if (spriteChildren.Length > 0)
        {
            mother.refreshMeshes();
        }
    }
    public void gotoAndStop(string sequencename)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        if (myseq == null)
        {
            CommandItem ci = new CommandItem();
            ci.command = CommandItem.eCommandItemType.eGotoAndStop;
            ci.strParam1 = sequencename;
            queuedCommands.Add(ci);
            return;
        }
        MovieClipAnimationSequence seq = getAnimationSequence(sequencename);
        // An unknown name keeps the current frame but still stops playback.
        if (seq != null)
        {
            curFrame = seq.startframe;
        }
        isPlaying = false;

        if (spriteChildren.Length > 0)
        {
            mother.refreshMeshes();
        }
    }
    void Start()
    {
        if (mother == null)
        {
            mother = GetComponent<FlashAnimationManager>();
        }
        StartCoroutine(startupDelay());
    }
    /// <summary>
    /// Waits one frame at a time until a sequence is assigned, by setMySequence or by a call that
    /// resolves it.
    /// </summary>
    IEnumerator startupDelay()
    {
        while (myseq == null)
            yield return null;
        if (myseq != null && Application.isPlaying)
        {
            refreshChildMCList(false); // Must be done when allChildren has been established
            refreshSpriteList();

            if (autoPlay || autoPlayAllMovieclips)
            {
                // Autoplay resumes the range that starts exactly on the current frame. Otherwise
                // the name is empty and the whole timeline plays.
                string cseqnam = getSequenceNameAtFrame((int)curFrame);
                play(cseqnam, loop, false);
            }
        }
    }
    void Update()
    {
        // Frame animation
        if (Application.isPlaying && isPlaying && myseq != null && myseq.frames != null)
        {
            if (Time.deltaTime > 0.1f) // Not nice... Waaaay too slow now...
                return;
            int oldFrame = (int)curFrame;
            // Advances by time, not by render frame: at framerate 30 and deltaTime 0.02 the clip
            // moves 0.6 frames. A frame longer than 0.1 s leaves the clip where it was.
            curFrame += Time.deltaTime * framerate;
            // The following code is run in map editor and is unpredictible so the while check is there to please it
            while (curFrame < 0)
            {
                curFrame += myseq.frames.Length;
            }
            // The range is inclusive of playbackEnd, so playback overruns once curFrame reaches
            // playbackEnd + 1.
            if (curFrame >= playbackEnd+1)
            {
                isPlaying = false;
                if (loop)
                {
                    // Keeps the fractional overshoot. With origin 10 and end 19, a curFrame of
                    // 20.4 becomes 10.4.
                    curFrame -= playbackEnd - playbackOrigin + 1;
                    isPlaying = true;
                }
                else if (returnToOriginOnPlayStop)
                {
                    curFrame = playbackOrigin;
                }
                else
                {
                    curFrame = playbackEnd;
                }
            }
            // Check for frame callbacks
            if ((int)curFrame != oldFrame)
            {
                foreach (FrameScript fs in framescripts)
                {
                    if (fs.framenum == (int)curFrame)
                    {
                        TubeEvent tbe = new TubeEvent();
                        tbe.currentTarget = this;
                        tbe.framenum = fs.framenum;
                        fs.func(tbe);
                    }
                }
                // Check for scripts at timeline
                int cframe = (int)curFrame;
                // Timeline labels come from the whole sequence, not the playing range. The bounds
                // check keeps the index valid.
                if (cframe < myseq.frames.Length)
                {
                    string lab = myseq.frames[cframe].label;
                    string[] tkns = lab.Split(new char[] { '_' });

                    // "event_hit_big" raises onTimelineEvent with "hit_big". Only the first
                    // underscore is cut, and a bare "event" with no underscore raises nothing.
                    if (tkns[0] == "event" && tkns.Length > 1)
                    {
                        if (onTimelineEvent != null)
                            onTimelineEvent(lab.Substring(tkns[0].Length + 1), this);
                    }
                    else if ((tkns[0] == "sound" || tkns[0] == "soundevent") && tkns.Length > 1)
                    {
                        // Sound labels go to the clip's own handler when one is attached,
                        // otherwise to the manager.
                        if (onSoundEvent != null)
                            onSoundEvent(lab.Substring(tkns[0].Length + 1), this);
                        else
                            mother.OnMovieClipSoundEvent(lab.Substring(tkns[0].Length + 1), this);
                    }
                }
            }
        }
        else if (Application.isPlaying && isPlaying)
        {
            print("Got no sequence... or no frames");
        }

        // Child visibility is refreshed every Update, whether or not this clip is playing.
        foreach (FlashMovieClip child in children)
        {
            refreshChildMC(child);
        }
        // Queued commands run only while stopped, and only one per Update. A looping clip never
        // reaches them.
        if (isPlaying == false && queuedCommands.Count > 0)
        {
            executeQueuedCommands();
        }
    }
    void OnDisable()
    {
        // Looping playback and the explicit flag both restart the timeline at frame 0. OnEnable
        // below does the same.
        if ((isPlaying && loop) || resetTimelineOnEnable)
        {
            curFrame = 0;
            if (myseq != null)
                myseq.setFrame(0);
        }
    }
    void OnEnable()
    {
        if ((isPlaying && loop) || resetTimelineOnEnable)
        {
            curFrame = 0;
            if (myseq != null)
                myseq.setFrame(0);
        }
        if (GetComponent<MeshFilter>() != null)
        {
            // Drops the previous mesh so it is rebuilt after re-enabling.
            GetComponent<MeshFilter>().sharedMesh = null;
        }
        spritesAllocated = 0;
        if (mother != null)
        {
            mother.registerMovieClip(this);
        }
    }
    /// <summary>
    /// Order matters. Child clips and ranges must exist before queued commands, which look ranges
    /// up by name.
    /// </summary>
    public void setMySequence(FlashAnimationManager.FlashAnimationSequence seq)
    {
        if (myseq == seq)
            return;
        myseq = seq;
        refreshChildMCList(false);
        refreshSequenceList();
        executeQueuedCommands();
    }
    private void executeQueuedCommands()
    {
        if (queuedCommands == null || myseq == null)
            return;
        if (queuedCommands.Count == 0)
            return;
        CommandItem ci = queuedCommands[0];
        switch (ci.command)
        {
            case CommandItem.eCommandItemType.ePlay:
                play(ci.strParam1, ci.param2 > 0, ci.param3 > 0);
                break;
            case CommandItem.eCommandItemType.eGotoAndStop:
                // A queued gotoAndStop("") falls through to frame gotoAndStop(0), because param1
                // defaults to 0.
                if (ci.strParam1 != string.Empty)
                {
                    gotoAndStop(ci.strParam1);
                }
                else
                {
                    gotoAndStop((int)ci.param1);
                }
                break;
        }
        // Removed after running, so a command that queues itself again lands behind the rest.
        queuedCommands.RemoveAt(0);
    }

    public class MovieClipAnimationSequence
    {
        public bool isUserGenerated;
        public string name;
        public int startframe;
        public int endFrame;
    }

    /// <summary>
    /// Rebuilds the named ranges from frame labels. Each non-empty label that is not an event or
    /// sound label starts a range, and the previous range ends on the frame before. With "idle" on
    /// 0, "run" on 10, "event_x" on 15 and 20 frames, the ranges are idle 0..9 and run 10..19.
    /// </summary>
    private void refreshSequenceList()
    {
        List<MovieClipAnimationSequence> newlist = new List<MovieClipAnimationSequence>();
        // This local shadows the field, so the field is reached as this.myseq below.
        MovieClipAnimationSequence myseq = null;
        for (int i = 0; i < this.myseq.frames.Length; i++)
        {
            FlashAnimationManager.FlashAnimationFrame frame = this.myseq.frames[i];
            if (frame.label == string.Empty)
                continue;

            bool isAnimSequence = true;
            string[] tokens = frame.label.Split(new char[] { '_' });
            // A label counts as an event or sound label only when it contains an underscore. A
            // plain "sound" becomes a range name.
            if (tokens.Length > 1)
            {
                if (tokens[0] == "event")
                {
                    isAnimSequence = false;
                }
                else if (tokens[0] == "soundevent")
                {
                    isAnimSequence = false;
                }
                else if (tokens[0] == "sound")
                {
                    isAnimSequence = false;
                }
            }
            if (isAnimSequence)
            {
                MovieClipAnimationSequence newseq = new MovieClipAnimationSequence();
                newseq.name = frame.label;
                newseq.startframe = i;
                if (myseq != null)
                {
                    myseq.endFrame = i - 1;
                }
                myseq = newseq;
                newlist.Add(myseq);
            }
        }
        if (myseq != null)
        {
            myseq.endFrame = this.myseq.frames.Length - 1;
        }
        // User-generated ranges survive a rebuild and are placed after the label ranges.
        if(this.sequences != null)  {
            foreach(MovieClipAnimationSequence a in this.sequences) {
                if(a.isUserGenerated) {
                    newlist.Add(a);
                }
            }
        }
        sequences = newlist;
    }
    private List<MovieClipAnimationSequence> sequences;
    public int getNumAnimationSequences()
    {
        if (sequences == null)
            refreshSequenceList();
        return sequences.Count;
    }
    public MovieClipAnimationSequence getAnimationSequence(int idx)
    {
        if (sequences == null)
            refreshSequenceList();
        if (idx >= 0 && idx < sequences.Count)
        {
            return sequences[idx];
        }
        return null;
    }
    public MovieClipAnimationSequence getAnimationSequence(string name)
    {
        if (sequences == null)
            refreshSequenceList();

        foreach (MovieClipAnimationSequence seq in sequences)
        {
            if (seq.name == name)
                return seq;
        }
        return null;
    }
    public string[] getAnimationSequenceList()
    {
        List<string> retlist = new List<string>();
        if (sequences == null)
            return retlist.ToArray();
        foreach (MovieClipAnimationSequence seq in sequences)
        {
            retlist.Add(seq.name);
        }
        return retlist.ToArray();
    }
    public string getSequenceNameAtFrame(int framenum)
    {
        if (sequences == null)
            return string.Empty;

        foreach (MovieClipAnimationSequence seq in sequences)
        {
            // Only a range's exact start frame matches. Any other frame gives an empty string.
            if (seq.startframe == framenum)
            {
                return seq.name;
            }
        }
        return string.Empty;
    }

    void OnApplicationQuit()
    {
        spritesAllocated = 0;
    }
    /// <summary>
    /// Walks up through parent clips and stops at the first parent that is neither a manager nor a
    /// clip.
    /// </summary>
    public FlashAnimationManager findMotherRcr()
    {
        print("Try to find mother" + this.name);
        if (this.transform.parent == null)
            return null;
        if (this.transform.parent.GetComponent<FlashAnimationManager>() != null)
            return this.transform.parent.GetComponent<FlashAnimationManager>();
        if (this.transform.parent != null && this.transform.parent.GetComponent<FlashMovieClip>())
        {

            return this.transform.parent.GetComponent<FlashMovieClip>().findMotherRcr();
        }
        return null;
    }
    /// <summary>
    /// Shows the child only while this clip's current frame holds a sprite whose subsequence has
    /// the child's sequence name. Children with no mcparent are left alone.
    /// </summary>
    public void refreshChildMC( FlashMovieClip child)
    {
        if (child == null)
            return;
        if (myseq == null)
            return;
        if (child.mcparent == null)
            return;
        if (child.myseq == null)
        {
            child.setMySequence( mother.getSequence(child.movieclipname));
        }
         // Get relevant sprite info
        FlashAnimationManager.FlashAnimationFrame cFrame = myseq.frames[(int)curFrame % myseq.frames.Length];
        bool isVisibleChild = false;
        foreach (TPSpriteManager.TPSprite spr in cFrame.sprites)
        {
            if (spr.subsequence == null)
                continue;
            if (child.myseq == null)
                continue;
            if (spr.subsequence.name == child.myseq.name)
            {
                isVisibleChild = true;
            }
        }

        if (child.autoEnableDisableMesh)
            child.gameObject.SetActive(isVisibleChild);
    }
    /// <summary>
    /// Removing first keeps one entry per object and moves it to the end of the list.
    /// </summary>
    public void setDisplayObjectOnTop(FlashDisplayObject fs)
    {
        onTop.Remove(fs);
        onTop.Add(fs);
    }
    public void setDisplayObjectOriginalDepth(FlashDisplayObject fs)
    {
        onTop.Remove(fs);
    }
    /// <summary>
    /// Matches by instance name, not by object.
    /// </summary>
    public bool isSpriteOnTop(TPSpriteManager.TPSprite sprit)
    {
        foreach (FlashDisplayObject fd in onTop)
        {
            if (fd.instanceName == sprit.instanceName)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Hidden sprites that appear in the frame are switched back on in spriteWasQueued.
    /// </summary>
    public void disableAllDisableableSprites()
    {
        foreach (FlashSprite fsp in spriteChildren)
        {
            if (fsp == null)
                continue;
            if (fsp.disableOnNotPresent)
            {
                fsp.gameObject.SetActive(false);
            }
        }
    }
    // Below should really be in SpriteManager - Wait a sec... mesh .. movieclip specific... Not in sprite manager...
    public void spriteQueueInitiated()
    {
    }
    /// <summary>
    /// Reconciles a frame sprite with its hook object. Locked parts are pushed from the animation
    /// onto the hook's transform. Unlocked parts are read from the transform into a copy, so the
    /// shared frame data is not changed.
    /// </summary>
    public TPSpriteManager.TPSprite spriteWasQueued(TPSpriteManager.TPSprite sprite, float[] masterTrans2D=null, Transform masterTrans=null)
    {
        TPSpriteManager.TPSprite retsprite = sprite;
        foreach (FlashSprite fsp in spriteChildren)
        {
            if (fsp == null)
                continue;
            if (fsp.instanceName == sprite.instanceName)
            {
                if (fsp.disableOnNotPresent)
                {
                    fsp.gameObject.SetActive(true);
                }
                if (fsp.lockScale == false || fsp.lockRotation == false || fsp.lockPosition == false)
                {
                    retsprite = new TPSpriteManager.TPSprite();
                    retsprite.info = sprite.info;
                    retsprite.skew = sprite.skew;

                    retsprite.position = fsp.lockPosition ? sprite.position : new Vector2(fsp.transform.localPosition.x, fsp.transform.localPosition.y);
                    // Rotation is negated both when read and when written, so a locked round trip
                    // keeps the same angle.
                    retsprite.rotation = fsp.lockRotation ? sprite.rotation : -fsp.transform.localRotation.eulerAngles.z;
                    retsprite.scale = fsp.lockScale ? sprite.scale : new Vector2(fsp.transform.localScale.x, fsp.transform.localScale.y);
                    // With trans cleared, later users build the matrix from position, rotation and
                    // scale, as getBoundsRcr does.
                    retsprite.trans = null;
                    retsprite.z = sprite.z;

                    retsprite.instanceName = sprite.instanceName;
                }
                if (fsp.lockPosition)
                {
                    fsp.transform.localPosition = new Vector3(retsprite.position.x, retsprite.position.y, 0);
                }
                if (fsp.lockRotation)
                {
                    fsp.transform.localRotation = Quaternion.Euler(0, 0, -retsprite.rotation);
                }
                if (fsp.lockScale)
                {
                    fsp.transform.localScale = new Vector3(retsprite.scale.x, retsprite.scale.y, 1);
                }
            }
        }
        return retsprite;
    }
    /// <summary>
    /// parentMC must be cleared first, because checkFlashSpriteExistences drops sprites without a
    /// parent and so removes this one from spriteChildren.
    /// </summary>
    public void freeSpriteInstance(FlashSprite target)
    {
        if (target.parentMC == null)
            return;
        target.parentMC = null;
        checkFlashSpriteExistences();
        target.gameObject.AddComponent("MeshFilter");
        target.gameObject.AddComponent("MeshRenderer");
        MeshRenderer rend = target.GetComponent<MeshRenderer>();
        rend.sharedMaterial = mother.renderer.sharedMaterial;
        // Toggling enabled makes Unity run OnDisable and OnEnable again with the new components
        // present.
        target.enabled = false;
        target.enabled = true;
    }
    /// <summary>
    /// Returns the existing hook for an instance name, so repeated calls don't duplicate it. The
    /// spriteChildren list is pruned first so a stale entry is not returned.
    /// </summary>
    public FlashSprite createHookSprite(string _instancename)
    {
        checkFlashSpriteExistences();
        foreach (FlashSprite fsp in spriteChildren)
        {
            if (fsp.instanceName == _instancename)
            {
                return fsp;
            }
        }
        string newname = "spr_" + _instancename;
        GameObject holderGameObj = new GameObject(newname);
        holderGameObj.transform.parent = transform;
        holderGameObj.transform.localScale = new Vector3(1, 1, 1);
        holderGameObj.AddComponent<FlashSprite>();
        FlashSprite holder = holderGameObj.GetComponent<FlashSprite>();

        holder.instanceName = _instancename;
        holderGameObj.name = newname;
        holder.mother = mother;
        holder.parentMC = this;
        holder.spriteInfoName = getSpriteInfoNameByInstanceName(_instancename);

        List<FlashSprite> spchild = new List<FlashSprite>(spriteChildren);
        spchild.Add(holder);
        spchild.Remove(null);   // Why does it do this...
        spriteChildren = spchild.ToArray();

        return holder;
    }
    /// <summary>
    /// Unity destroys the objects at the end of the frame, but the list is emptied at once.
    /// </summary>
    public void destroyAllHookSprites()
    {
        foreach (FlashSprite fsp in spriteChildren)
        {
            if (fsp == null)
                continue;
            GameObject.Destroy(fsp.gameObject);
        }
        spriteChildren = new FlashSprite[0];
    }
    /// <summary>
    /// Lists non-movieclip instance names once each. Names starting with "instance" go to the end
    /// in discovery order, and all others are inserted at the front.
    /// </summary>
    public string[] getSpriteInstanceNameList()
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }

        List<string> names = new List<string>();
        foreach (FlashAnimationManager.FlashAnimationFrame frame in myseq.frames)
        {
            foreach (TPSpriteManager.TPSprite spr in frame.sprites)
            {
                if (spr.subsequence != null)
                    continue;
                if (names.IndexOf(spr.instanceName) < 0)
                {
                    if (spr.instanceName.Length >= 8 && spr.instanceName.Substring(0, 8) == "instance")
                    {
                        names.Add(spr.instanceName);
                    }
                    else
                    {
                        names.Insert(0, spr.instanceName);
                    }
                }
            }
        }
        return names.ToArray();
    }

    /// <summary>
    /// Returns the info name from the first frame that uses this instance, or null. Requires myseq
    /// to be set.
    /// </summary>
    public string getSpriteInfoNameByInstanceName(string instanceName)
    {
        foreach (FlashAnimationManager.FlashAnimationFrame frame in myseq.frames)
        {
            foreach (TPSpriteManager.TPSprite spr in frame.sprites)
            {
                if (spr.subsequence != null)
                    continue;
                if (instanceName == spr.instanceName)
                {
                    return spr.infoName;
                }
            }
        }
        return null;
    }
    public void generateCompleteSubhiearcy(bool free=false)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        // Recurses through every level, creating missing child clip objects as it goes.
        refreshChildMCList(true);    // Should it really autogenerate here? Seems like someone is going to get an unpleasant surprise one day. BTW: This is editor stuff.. A pain to decrypt...
        foreach (FlashMovieClip fmc in children)
        {
            // Freed children get their own mesh and lose mcparent, which makes refreshChildMC stop
            // toggling them.
            if (free)
            {
                fmc.meshGeneration = FlashMovieClip.eMeshGenerationType.ownMesh;
                fmc.mcparent = null;
            }
            fmc.generateCompleteSubhiearcy(free);
        }
    }
    /// <summary>
    /// Keeps sprites that still exist, are direct transform children of this object and have an
    /// instance name not already kept. The first with a given name wins.
    /// </summary>
    public void refreshSpriteList()
    {
        FlashSprite[] allSprites = GetComponentsInChildren<FlashSprite>();
        List<FlashSprite> newlist = new List<FlashSprite>();
        foreach (FlashSprite fsp in spriteChildren)
        {
            bool isok = true;
            bool isfound = false;
            foreach (FlashSprite f in allSprites)
            {
                if (f.transform.parent != transform)
                    continue;
                if (f == fsp)
                {
                    isfound = true;
                    break;
                }
            }
            if (!isfound)
            {
                isok = false;
            }
            if (fsp == null)
            {
                isok = false;
            }
            else
            {
                foreach (FlashSprite s in newlist)
                {
                    if (s.instanceName == fsp.instanceName)
                    {
                        isok = false;

                    }
                }
            }
            if (isok)
            {
                newlist.Add(fsp);
            }
        }
        spriteChildren = newlist.ToArray();
    }
    /// <summary>
    /// Drops destroyed entries and sprites that have been freed from this clip.
    /// </summary>
    public void checkFlashSpriteExistences()
    {
        List<FlashSprite> fsprites = new List<FlashSprite>();
        foreach (FlashSprite fsp in spriteChildren)
        {
            if (fsp == null)
                continue;
            if (fsp.parentMC == null)
                continue;
            fsprites.Add(fsp);
        }
        spriteChildren = fsprites.ToArray();
    }
    public void generateCompleteSpritehookup(bool free)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        string[] instancenamelist = getSpriteInstanceNameList();
        List<FlashSprite> createdSprites = new List<FlashSprite>();
        foreach (string s in instancenamelist)
        {
            FlashSprite newFS = createHookSprite(s);
            createdSprites.Add(newFS);
        }

        // Because always to do manually
        if (free)
        {
            // Meshes are refreshed before freeing, so the hooks get their placement first.
            mother.refreshMeshes();
            foreach (FlashSprite newFS in createdSprites)
            {
                freeSpriteInstance(newFS);
            }
        }
    }
    public void refreshChildMCList(bool createNew)
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
            if (myseq == null)
            {
                Debug.LogWarning("NO sequence of flash movieclip " + this.name + " movieclipname: " + movieclipname);
                return;
            }
        }
        // Iterates backwards so that RemoveAt does not skip the element after a removed one.
        for (int i = children.Count - 1; i >= 0; i--)
        {
            if (children[i] == null)
            {
                children.RemoveAt(i);
            }
            else if (children[i].transform.parent != this.transform)
            {
                children.RemoveAt(i);
            }
        }
        // Not sure about this...
        foreach (FlashAnimationManager.FlashAnimationFrame frame in myseq.frames)
        {
            foreach (TPSpriteManager.TPSprite spr in frame.sprites)
            {
                if (spr.subsequence != null)
                {
                    // This is a movieclip
                    string instancename = spr.instanceName;
                    FlashMovieClip childMc=null;
                    foreach (FlashMovieClip fmc in children)
                    {
                        if( fmc.instanceName == spr.instanceName && fmc.mcparent == this)
                        {
                            childMc = fmc;
                        }
                    }
                    // Special condition on movieclip updating
                    if (childMc == null)
                    {
                        // Falls back to direct transform children matching by instance or
                        // movieclip name. Only clips whose mcparent is already this one are
                        // adopted.
                        for (int childNum = 0; childNum < transform.childCount; childNum++)
                        {
                            if (transform.GetChild(childNum).GetComponent<FlashMovieClip>() != null)
                            {
                                FlashMovieClip fmc = transform.GetChild(childNum).GetComponent<FlashMovieClip>();
                                if (fmc.instanceName == spr.instanceName || fmc.movieclipname==spr.instanceName)
                                {
                                    if (fmc.mcparent == this)
                                    {
                                        if (fmc.mcparent != null)
                                        {
                                            fmc.mcparent = this;
                                        }
                                        fmc.instanceName = fmc.movieclipname; // <<- This might cause conflicts later. Like when trying to find a name in a huge komplex line in flash // I'm wondering about this...
                                        children.Add(fmc);
                                        childMc = fmc;
                                    }
                                }
                            }
                        }

                    }
                    // New child clips take this object's material and the position the sprite has
                    // in the first frame that contains it.
                    if (childMc == null && createNew)
                    {
                        GameObject newmcgameobj = new GameObject("mc_" + instancename);
                        newmcgameobj.transform.parent = transform;
                        newmcgameobj.transform.localScale = new Vector3(1, 1, 1);

                        // Should be a MeshFilter
                        newmcgameobj.AddComponent("MeshFilter");
                        newmcgameobj.AddComponent("MeshRenderer");
                        newmcgameobj.AddComponent("FlashMovieClip");
                        FlashMovieClip newmc = newmcgameobj.GetComponent<FlashMovieClip>();
                        newmc.mother = mother; // essential
                        MeshRenderer rend = newmcgameobj.GetComponent<MeshRenderer>();
                        if (rend != null)
                        {
                            rend.sharedMaterial = renderer.sharedMaterial;
                        }
                        newmc.movieclipname = spr.instanceName; // :'(
                        newmc.instanceName = spr.instanceName;
                        newmc.mcparent = this;
                        newmc.transform.localPosition = new Vector3(spr.position.x, spr.position.y, 0);
                        children.Add(newmc);
                    }
                }
            }
        }
    }

    public UnityEngine.Bounds getBounds()
    {
        FlashAnimationManager.FlashAnimationFrame frameData = myseq.getAnimFrame((int)curFrame);
        Bounds bounds = getBoundsRcr(frameData);
        bounds = TransformBounds(bounds, transform);
        return bounds;
    }
    /// <summary>
    /// An empty frame gives zero-size bounds at the origin. Nested clips contribute only their
    /// frame 0.
    /// </summary>
    private Bounds getBoundsRcr(FlashAnimationManager.FlashAnimationFrame frm)
    {
        if (frm.sprites.Length == 0)
        {
            return new Bounds(new Vector3(), new Vector3());
        }
        // Sentinels that any real sprite corner replaces.
        Vector2 minpos = new Vector2(100000, 100000);
        Vector3 maxpos = new Vector2(-100000, -100000);
        foreach (TPSpriteManager.TPSprite spr in frm.sprites)
        {
            Bounds b;
            if (spr.subsequence != null)
            {
                b = getBoundsRcr(spr.subsequence.getAnimFrame(0));
                b = TransformBounds(b, TPSpriteManager.createTransformMatrix(spr.position, spr.rotation, spr.scale, spr.skew));
                if (b.min.x < minpos.x)
                    minpos.x = b.min.x;
                if (b.min.y < minpos.y)
                    minpos.y = b.min.y;

                if (b.max.x > maxpos.x)
                    maxpos.x = b.max.x;
                if (b.max.y > maxpos.y)
                    maxpos.y = b.max.y;
            }
            else if (spr.info != null)
            {
                Vector2 offset = spr.info.offset;
                // The offset's y is flipped before use.
                offset.y *= -1;
                Vector2 topLeft = (-spr.info.size * 0.5f) + offset;
                Vector2 bottomRight = (spr.info.size * 0.5f) + offset;

                if (spr.trans != null)
                {
                    topLeft = TPSpriteManager.transformBy2DMatrix(topLeft, spr.trans);
                    bottomRight = TPSpriteManager.transformBy2DMatrix(bottomRight, spr.trans);
                }
                else
                {
                    float[] transformMatrix = TPSpriteManager.createTransformMatrix(spr.position, spr.rotation, spr.scale, spr.skew);
                    topLeft = TPSpriteManager.transformBy2DMatrix(topLeft, transformMatrix);
                    bottomRight = TPSpriteManager.transformBy2DMatrix(bottomRight, transformMatrix);
                }
                if (topLeft.x < minpos.x)
                    minpos.x = topLeft.x;
                if (topLeft.y < minpos.y)
                    minpos.y = topLeft.y;

                if (topLeft.x > maxpos.x)
                    maxpos.x = topLeft.x;
                if (topLeft.y > maxpos.y)
                    maxpos.y = topLeft.y;

                if (bottomRight.x > maxpos.x)
                    maxpos.x = bottomRight.x;
                if (bottomRight.y > maxpos.y)
                    maxpos.y = bottomRight.y;

                if (bottomRight.x < minpos.x)
                    minpos.x = bottomRight.x;
                if (bottomRight.y < minpos.y)
                    minpos.y = bottomRight.y;
            }
        }
        Vector3 sizes = new Vector3(maxpos.x - minpos.x, maxpos.y - minpos.y, 0);
        Vector3 center = new Vector3(minpos.x + sizes.x / 2f, minpos.y + sizes.y / 2f, 0);
        Bounds bounds = new Bounds(center, sizes);
        return bounds;
    }
    public void createBoxCollider()
    {
        if (myseq == null)
        {
            myseq = mother.getSequence(movieclipname);
        }
        // getBounds returns world space because of TransformPoint.
        Bounds b = getBounds();
        gameObject.AddComponent<BoxCollider>();
        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        Vector3 pos = b.center;
        // Converts the world-space center back to local space by subtracting the world position.
        pos.x -= transform.position.x;
        pos.y -= transform.position.y;
        collider.center = pos;
        Vector3 size = b.size;
        // Divides by world scale. A 10-unit world width under lossyScale 2 becomes a collider size
        // of 5.
        size.x *= 1 / transform.lossyScale.x;
        size.y *= 1 / transform.lossyScale.y;
        collider.size = size;
        collider.center = pos;
    }

    /// <summary>
    /// Only the min and max corners are mapped, and SetMinMax takes them as given.
    /// </summary>
    private static Bounds TransformBounds(Bounds b, float[] trans)
    {
        b.SetMinMax(
            TPSpriteManager.transformBy2DMatrix(b.min, trans),
            TPSpriteManager.transformBy2DMatrix(b.max, trans)
            );
        return b;
    }
    private static Bounds TransformBounds(Bounds b, Transform trans)
    {
        b.SetMinMax(
            trans.TransformPoint(b.min),
            trans.TransformPoint(b.max)
            );
        return b;
    }

    public void DumpInfo()
    {

        print("Movieclip instancename: " + this.instanceName);
        print("Movieclip movieclipname: " + this.movieclipname);
        foreach (FlashMovieClip fmc in children)
        {
            print("   " + fmc.name);
            print("       in  " + fmc.instanceName);
            print("       mcn " + fmc.movieclipname);
        }
    }
}
