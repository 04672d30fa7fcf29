/*
 * Reads a JSON sprite atlas whose "frames" and "meta" entries give each frame's pixel rectangle,
 * trim data and rotation, and stores one info record per frame with precomputed UV corners.
 * Callers register placed sprites each frame with putSpriteInList, which may cull them against
 * cullCamera, and drop them with removeSpriteFromList. refreshMesh then writes one quad per active
 * sprite into a mesh. All placement math uses 6-float affine matrices [a, b, c, d, tx, ty]. A
 * generation counter lets sprites holding info from an older atlas load find their frame again by
 * name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class TPSpriteManager : MonoBehaviour {

	/// <summary>
	/// One atlas frame as filled in by refreshAtlasData: pixel origin and size in the atlas, UV
	/// corners, trim offset and the load generation it came from.
	/// </summary>
	public class TPSpriteInfo {
		public string name;
		public Vector2 origin;
		public Vector2 size;
		public Vector2 uvtl;
		public Vector2 uvbr;
		public bool rotated;
		/// <summary>
		/// Shift in pixels (y pointing down) from the untrimmed source centre to the centre of the
		/// trimmed rectangle that is actually packed.
		/// </summary>
		public Vector2 offset;
		/// <summary>
		/// Stamped with generationidx at load; refreshMesh looks the name up again when this no
		/// longer matches.
		/// </summary>
		public int generation;
		
	}
	
	/// <summary>
	/// A placed instance of an atlas frame with its own position, rotation, scale and skew, which
	/// transformPoint turns into a matrix.
	/// </summary>
	public class TPSprite{
		
		public enum eSpriteType{sprite, refpoint, subsequence};
		public eSpriteType spriteType;
		
		public TPSpriteInfo info;
		
		public string infoName;
		public string instanceName;
		public Vector2 position;
		public float rotation;
		public Vector2 skew;
		public Vector2 scale;
		
		public int framespan;
		public int z;
		
		public FlashAnimationManager.FlashAnimationSequence subsequence;
		
		[HideInInspector]
		public float alpha = 1.0f;

		/// <summary>
		/// Lazily built local matrix cache. Once set, it is reused as is, so later changes to
		/// position, rotation, scale or skew only take effect after this is set back to null.
		/// </summary>
		public float[] trans;
		
		/// <summary>
		/// Scale is set to (1,1) because the Vector2 default of zero would collapse every corner
		/// onto the position.
		/// </summary>
		public TPSprite()
		{
			scale.Set(1.0f,1.0f);
			framespan = 1;
			z = 0;
			subsequence = null;
		}
		
	}
	
	/// <summary>
	/// Pairs a sprite with its parent 2D matrix, an optional parent Transform, alpha and tint. The
	/// sprites list reuses these objects, so their fields are overwritten when a slot is filled
	/// again.
	/// </summary>
	public class TPSpriteWithTrans{
		
		public TPSpriteManager.TPSprite sprite;
		public float[] masterTrans2D;
		public Transform masterTrans;
		
		public bool flipNorm;
		
		public float masterAlpha = 1.0f;
		public Color32 tint = new Color32(255,255,255,255);
		
		public TPSpriteWithTrans()
		{
			masterTrans2D = getIdentity();
		}		
	}
	
	public TextAsset atlas;
	private Hashtable atlasHash = null;
	/// <summary>
	/// Keyed by cleaned frame name and replaced with a new table on every refresh, so earlier
	/// records stay valid only through their generation check.
	/// </summary>
	private Hashtable spriteInfo = new Hashtable();
	
	private float _height;
	private float _width;
	protected int spritesAllocated = 0;
	
	/// <summary>
	/// Only the first activeSpriteCount entries are live; entries past that are parked wrappers
	/// that putSpriteInList reuses.
	/// </summary>
	List<TPSpriteWithTrans> sprites = new List<TPSpriteWithTrans>();
	/// <summary>
	/// Receives removed sprites when mayReuse is true; nothing in this class reads it back.
	/// </summary>
	List<TPSprite> spritesInactive = new List<TPSprite>();
	/// <summary>
	/// Optional; when assigned, putSpriteInList refuses sprites that land well off screen.
	/// </summary>
	public Camera cullCamera;


	
	/// <summary>
	/// Incremented on every refresh, even when no atlas is assigned, so all existing infos count as
	/// stale afterwards.
	/// </summary>
	private int generationidx = 0;
	
	int activeSpriteCount = 0;
	
	// Use this for initialization
	void Start () {
		
	}
					
	void OnEnable()
	{
		
	}
	
	/// <summary>
	/// The order follows Hashtable enumeration and is not sorted.
	/// </summary>
	public string[] getSpriteNameList()
	{
		List<string> strings = new List<string>();
		foreach(string key in spriteInfo.Keys){
			strings.Add(key);
		}
		
		return strings.ToArray();
		
		
	}		
	
	public void refreshAtlasData()
	{
		generationidx++;
		
		if(atlas == null)
			return;
		
		spriteInfo = new Hashtable();
		
		
		// Expects the top-level keys "frames" (name to frame data) and "meta" with "size" {w, h};
		// the w and h values must parse as integers.
		IDictionary atlasData = Json.Deserialize(atlas.text) as IDictionary;
		
		IDictionary framesHash = atlasData["frames"] as IDictionary;

		IDictionary metaHash = atlasData["meta"] as IDictionary;
		IDictionary sizeHash = metaHash["size"] as IDictionary;
		
		_height = int.Parse(sizeHash["h"].ToString());
		_width = int.Parse(sizeHash["w"].ToString());

		foreach(string name in framesHash.Keys){
		
				TPSpriteInfo inf = new TPSpriteInfo();
			
			// Non-ASCII characters are stripped from the key. If two names become equal,
			// Hashtable.Add throws.
			inf.name = makeNameValid(name);
			
			IDictionary frm = framesHash[name] as IDictionary;
				
			IDictionary frame = frm["frame"] as IDictionary;
				
			inf.origin.x = int.Parse(frame["x"].ToString());
			inf.origin.y = int.Parse(frame["y"].ToString());
			inf.size.x = int.Parse(frame["w"].ToString());
			inf.size.y = int.Parse(frame["h"].ToString());
				
			inf.generation = generationidx;
				
				      
   			IDictionary source = frm["spriteSourceSize"] as IDictionary;
  		    Vector2 sourcePos = new Vector2(float.Parse(source["x"].ToString()),float.Parse(source["y"].ToString()));
 		    Vector2 sourceSize = new Vector2(float.Parse(source["w"].ToString()),float.Parse(source["h"].ToString()));
                    
               IDictionary frameSize = frm["sourceSize"] as IDictionary;
               Vector2 originalSize = new Vector2(float.Parse(frameSize["w"].ToString()),float.Parse(frameSize["h"].ToString()));
			
				
			// For example, trimmed x = 2 and w = 10 inside a source 20 wide gives (2 + 5) - 10 =
			// -3, three pixels left of the source centre.
			inf.offset.x = (sourcePos.x + sourceSize.x/2) - originalSize.x/2;
			inf.offset.y = (sourcePos.y + sourceSize.y/2) - originalSize.y/2 ;
				
				
			// MiniJSON yields a bool here, whose ToString gives "True" or "False".
			inf.rotated = frm["rotated"].ToString() == "True";
				

			// V is flipped because atlas y grows downward. For a 256x256 atlas with a 32x16 frame
			// at (64,32): uvtl = (0.25, 0.875) and uvbr = (0.375, 0.8125).
			inf.uvtl.x = inf.origin.x/_width;
			inf.uvtl.y = 1.0f -  (inf.origin.y/_height);
				
			// A rotated frame is stored turned in the atlas, so its width and height swap when
			// finding the far corner.
			inf.uvbr.x = (inf.origin.x + (inf.rotated ? inf.size.y : inf.size.x))/_width;
			inf.uvbr.y = 1.0f - (inf.origin.y + (inf.rotated ? inf.size.x: inf.size.y))/_height;
					
			spriteInfo.Add(inf.name,inf);


			
		}		
		
		
	}
	
	/// <summary>
	/// Returns null for an unknown name, because the Hashtable indexer yields null for missing
	/// keys.
	/// </summary>
	public TPSpriteInfo getSpriteInfo(string name)
	{
		
		TPSpriteInfo info = (TPSpriteInfo)spriteInfo[name];
		return info;
	}
	
	private void deactivateSprite(TPSprite sprite)
	{
		removeSpriteFromList(sprite);
		
	}
	
	public TPSpriteWithTrans getSpriteWithTrans(TPSprite sprite, Transform masterTransform, float[] masterTransform2D)
	{
		TPSpriteWithTrans t = new TPSpriteWithTrans();
		
		t.sprite = sprite;
		t.masterTrans = masterTransform; 
		t.masterTrans2D = masterTransform2D; 
		t.masterAlpha = sprite.alpha;
		
		return t;
	}
	
	/// <summary>
	/// Activates a sprite in the next free slot and returns its wrapper, or returns null when it
	/// was culled.
	/// </summary>
	public TPSpriteWithTrans putSpriteInList(TPSprite sprite, Transform masterTransform, float[] masterTransform2D)
	{
		if(cullCamera)
		{
			Vector3 spritePos = transformBy2DMatrix(sprite.position, masterTransform2D);
			
			Vector3 worldPos;
			if(masterTransform != null)		
				worldPos = masterTransform.TransformPoint(spritePos);
			else
				worldPos = spritePos;
			
			Vector3 pos = cullCamera.WorldToScreenPoint(worldPos);
			
			// Culling margin scales with a 1024-pixel reference width. At Screen.width 2048 a
			// 100x50 frame gets 100 * 2 * 1.4 = 280 pixels of slack beyond each edge.
			float scale = Screen.width / 1024.0f;
			float spriteExtent =  Mathf.Max(sprite.info.size.x,sprite.info.size.y) * scale * 1.4f;
			
			if(pos.x < -spriteExtent || pos.x > Screen.width+spriteExtent
			|| pos.y < -spriteExtent || pos.y > Screen.height+spriteExtent)
			{
				return null;
				
			}
		}
		
		TPSpriteWithTrans sprout = null;
		// When every list entry is live, a new wrapper is appended; otherwise the parked wrapper
		// at activeSpriteCount is overwritten.
		if(activeSpriteCount >= sprites.Count)
		{
			sprites.Add(getSpriteWithTrans(sprite, masterTransform, masterTransform2D));
			sprout = sprites[activeSpriteCount];
			activeSpriteCount++;
		}
		else
		{
			sprites[activeSpriteCount].sprite = sprite;
			sprites[activeSpriteCount].masterTrans = masterTransform; 
			sprites[activeSpriteCount].masterTrans2D = masterTransform2D; 
			sprites[activeSpriteCount].masterAlpha = sprite.alpha;
			sprout = sprites[activeSpriteCount];
			activeSpriteCount++;
		}
		
		return sprout;
		
	}
	
	/// <summary>
	/// Keeps live entries contiguous and in order. With [A,B,C] live, removing A gives [B,C,A] and
	/// a count of 2, and A's wrapper is kept for reuse.
	/// </summary>
	public void removeSpriteFromList(TPSprite sprite, bool mayReuse = true)
	{
		int i = 0;

		for(i=0;i<activeSpriteCount;i++)
		{
			if(sprites[i].sprite == sprite)
				break;
		}
		
		// A sprite that is not live is ignored.
		if(i == activeSpriteCount)
			return;
		
		TPSpriteWithTrans removed = sprites[i];
		for(int k=i;k<activeSpriteCount-1;k++)
		{
			sprites[k] = sprites[k+1];
		}
		sprites[activeSpriteCount-1] = removed;
		
		activeSpriteCount--;
		
		if(mayReuse)
			spritesInactive.Add(sprite);
			
	}
	
	/// <summary>
	/// Drops the parked wrappers too, so later additions allocate fresh ones.
	/// </summary>
	public void clearAllSprites()
	{
		sprites.Clear();
		activeSpriteCount = 0;
	}
	
	/// <summary>
	/// Builds and caches sprite.trans by transforming the origin with the identity matrix.
	/// </summary>
	public void calculateTransform(TPSprite sprite)
	{
		transformPoint(sprite, new Vector2(0,0), getIdentity());
	}
	
	/// <summary>
	/// Rebuilds the mesh on mcTarget's MeshFilter with four vertices and six indices per sprite. It
	/// reports the quad capacity through _spritesAllocated.
	/// </summary>
	protected void refreshMesh(GameObject mcTarget, ref int _spritesAllocated)
	{
		
		Mesh m = null;
		MeshFilter mf = (MeshFilter)(mcTarget.GetComponent(typeof(MeshFilter)));
		
		if(mf == null)
		{	
			return;
		}		
		
		if(mf.sharedMesh == null)
		{
			m = new Mesh();
			m.name = "FlashMCMesh";
			m.Clear();
			mf.mesh = m;
		}
		else
		{
			m = mf.sharedMesh;
		}
		
		Vector3[] vertices = m.vertices;
		
		Vector2[] uv = m.uv;
		Color32[] colors = m.colors32;
		int[] tri = m.triangles;
		
		// Capacity is read from the current vertex count and grows in steps of 20 quads. For
		// example, 40 vertices (10 quads) with 25 sprites grows to 30.
		_spritesAllocated = vertices.Length / 4;
		if(sprites.Count > _spritesAllocated)
		{
			while(sprites.Count > _spritesAllocated)
			{
				_spritesAllocated = _spritesAllocated + 20;
			}
			
			vertices = new Vector3[_spritesAllocated * 4];
			uv = new Vector2[_spritesAllocated * 4];
			tri = new int[_spritesAllocated * 6];
			colors = new Color32[_spritesAllocated * 4];
			
			m.Clear();
		}
		
		int v = 0;
		int t = 0;
		int sc = 0;
		// Sprites without info, or whose frame is missing after an atlas reload, are skipped and
		// use no quad.
		for(int si=0;si<activeSpriteCount;si++)
		{				
			TPSpriteWithTrans s = sprites[si];
			TPSprite tpspr = s.sprite;
			if(tpspr == null)
				continue;
			if(tpspr.info == null)
				continue;
			if(tpspr.info.generation != generationidx)
			{
				tpspr.info = getSpriteInfo(tpspr.info.name);
				if(tpspr.info == null)
				continue;
			}	
			
			{
				Vector2 offset = tpspr.info.offset;
				// Atlas offsets are y-down while mesh space is y-up.
				offset.y *= -1;
				// Example: masterAlpha 0.5 gives byte 127, which replaces the tint's own alpha.
				byte alpha = (byte)((s.masterAlpha) * 255.0f);
				Color32 tint = s.tint;
				tint.a = alpha;
				
					// Colors are written only when the array has room. A reused mesh whose colors
					// array is shorter than its vertex array keeps no colour for these quads.
					if(v+3<colors.Length)
					{
						colors[v] = tint;
						colors[v+1] = tint;
						colors[v+2] = tint;
						colors[v+3] = tint;
					}
				// Corners in order: top-left, top-right, bottom-left, bottom-right, centred on the
				// frame plus its trim offset.
				Vector2 p1 = new Vector2(-tpspr.info.size.x/2, tpspr.info.size.y/2) + offset;
				Vector2 p2 = new Vector2(tpspr.info.size.x/2, tpspr.info.size.y/2) + offset;
				Vector2 p3 = new Vector2(-tpspr.info.size.x/2, -tpspr.info.size.y/2) + offset;
				Vector2 p4 = new Vector2(tpspr.info.size.x/2, -tpspr.info.size.y/2) + offset;
				
				p1 = transformPoint(tpspr, p1,s.masterTrans2D);
				p2 = transformPoint(tpspr, p2,s.masterTrans2D);
				p3 = transformPoint(tpspr, p3,s.masterTrans2D);
				p4 = transformPoint(tpspr, p4,s.masterTrans2D);
				
				vertices[v] = p1;
				vertices[v+1] = p2;
				vertices[v+2] = p3;
				vertices[v+3] = p4;
				// With a parent Transform, corners go to world space through it and back into this
				// object's local space, so the mesh drawn here lines up with the parent.
				if(s.masterTrans)
				{
					Vector3 p = vertices[v+0];
					Vector3 aa = vertices[v+1];
					Vector3 bb = vertices[v+2];
					Vector3 c = vertices[v+3];
					
					p = s.masterTrans.TransformPoint(p);
					aa = s.masterTrans.TransformPoint(aa);
					bb = s.masterTrans.TransformPoint(bb);
					c = s.masterTrans.TransformPoint(c);
					
					p = this.transform.InverseTransformPoint(p);
					aa = this.transform.InverseTransformPoint(aa);
					bb = this.transform.InverseTransformPoint(bb);
					c = this.transform.InverseTransformPoint(c);
					
					vertices[v+0] = p;
					vertices[v+1] = aa;
					vertices[v+2] = bb;
					vertices[v+3] = c;
					
				}
				
				// For rotated frames, UV corners are turned a quarter-turn to undo the packing
				// rotation.
				if(tpspr.info.rotated)
				{
	
					uv[v].x = tpspr.info.uvbr.x;
					uv[v].y = tpspr.info.uvtl.y;
					uv[v+1].x = tpspr.info.uvbr.x;
					uv[v+1].y = tpspr.info.uvbr.y;
					uv[v+2].x = tpspr.info.uvtl.x;
					uv[v+2].y = tpspr.info.uvtl.y;
					uv[v+3].x = tpspr.info.uvtl.x;
					uv[v+3].y = tpspr.info.uvbr.y;
					
				}
				else
				{
					uv[v].x = tpspr.info.uvtl.x;
					uv[v].y = tpspr.info.uvtl.y;
					uv[v+1].x = tpspr.info.uvbr.x;
					uv[v+1].y = tpspr.info.uvtl.y;
					uv[v+2].x = tpspr.info.uvtl.x;
					uv[v+2].y = tpspr.info.uvbr.y;
					uv[v+3].x = tpspr.info.uvbr.x;
					uv[v+3].y = tpspr.info.uvbr.y;
				}

				// The sign of this cross product flips when the combined transform mirrors the
				// quad, so the index order is swapped to keep a consistent winding.
				float dir = Vector3.Cross((p3 - p1),(p2 - p1)).z;
				if(dir < 0)
				{
					tri[t] = v;
					tri[t+1] = v+2;
					tri[t+2] = v+1;
					
					tri[t+3] = v+1;
					tri[t+4] = v+2;
					tri[t+5] = v+3;
				}	
				else
				{
					tri[t] = v;
					tri[t+1] = v+1;
					tri[t+2] = v+2;
					
					tri[t+3] = v+1;
					tri[t+4] = v+3;
					tri[t+5] = v+2;
				}				
							
				v += 4;
				t += 6;	
					
				sc++;	
				if(sc > activeSpriteCount)	
				{
					print("ARG thjis is wrong "+sc + " "+activeSpriteCount);
					break;
				}	
				
			}

		}
		
		// Unused capacity gets all-zero indices, so leftover quads collapse to degenerate
		// triangles and draw nothing.
		for(;sc < _spritesAllocated; sc++)
		{
			tri[t] = 0;
			tri[t+1] = 0;
			tri[t+2] = 0;
			tri[t+3] = 0;
			tri[t+4] = 0;
			tri[t+5] = 0;
			t += 6;
		}
		
		m.vertices = vertices;
		
		m.uv = uv;
		m.triangles = tri;
		m.colors32 = colors;
		
		m.RecalculateBounds();
		
	
		
	}
	
	/// <summary>
	/// Builds [a, b, c, d, tx, ty] from Flash-style parts. Angles are in degrees, and skew counts
	/// as present when skew.x and skew.y differ by more than 0.01.
	/// </summary>
	public static float[] createTransformMatrix(Vector2 position, float rotation, Vector2 scale, Vector2 skew)
	{
		bool has_skew = Mathf.Abs(skew.x-skew.y)>0.01f;
		
		float[] trans = new float[6];
		
		if (has_skew)
		{
			trans = new float[6];
			float[] scale_i = new float[4];
			float dScaleY = skew.y/180 * Mathf.PI;
			float dScaleX = skew.x/180 * Mathf.PI;
			
			// These hold reciprocals, so the scale below becomes scale times cos(skew). For
			// example, skew.y = 60 halves scale.x.
			float cos_y = 1.0f/Mathf.Cos(dScaleY);
			float cos_x = 1.0f/Mathf.Cos(dScaleX);
			
			scale_i[0] = scale.x * (1.0f/cos_y);
			scale_i[1] = 0;
			scale_i[2] = 0;
			scale_i[3] = scale.y * (1.0f/cos_x);
			float[] skew_m = { 	1.0f, Mathf.Tan(skew.x/180 * Mathf.PI),
								Mathf.Tan(skew.y/180 * Mathf.PI), 1.0f };
								
			trans = matrixMult(skew_m, scale_i);
			trans[4] = position.x;
			trans[5] = position.y;
			
		}
		else // no skew
		{
		
			float[] scl = new float[4];
			scl[0] = scale.x; scl[1] = 0; scl[2] = 0; scl[3] = scale.y;
			
			float[] rotate = new float[4];
			// Rotation is negated. For example, 90 gives the matrix [0, 1, -1, 0], which maps
			// (1,0) to (0,-1).
			float r = -rotation / 180 * Mathf.PI ;
			
			rotate[0] = Mathf.Cos(r);
			rotate[1] = -Mathf.Sin(r);
			rotate[2] = Mathf.Sin(r);
			rotate[3] = Mathf.Cos(r);
			
			trans = matrixMult(scl, rotate);
			
			trans[4] = position.x;
			trans[5] = position.y;
		}
		
		return trans;
	}
	
	/// <summary>
	/// Applies the sprite's cached local matrix and then masterTrans. Here skew counts as present
	/// when the two skew values differ by more than 0.1.
	/// </summary>
	private Vector2 transformPoint(TPSprite s, Vector2 v1, float[] masterTrans)
	{
		bool has_skew = Mathf.Abs(s.skew.x-s.skew.y)>0.1f;
		
		if (has_skew)
		{

			if(s.trans == null)
			{
				s.trans = new float[6];
				float[] scale_i = new float[4];
				float dScaleY = s.skew.y/180 * Mathf.PI;
				float dScaleX = s.skew.x/180 * Mathf.PI;
				
				float cos_y = 1.0f/Mathf.Cos(dScaleY);
				float cos_x = 1.0f/Mathf.Cos(dScaleX);
				
				scale_i[0] = s.scale.x * (1.0f/cos_y);
				scale_i[1] = 0;
				scale_i[2] = 0;
				scale_i[3] = s.scale.y * (1.0f/cos_x);
				float[] skew_m = { 	1.0f, Mathf.Tan(s.skew.x/180 * Mathf.PI),
									Mathf.Tan(-s.skew.y/180 * Mathf.PI), 1.0f };
									
				s.trans = matrixMult(skew_m, scale_i);
				s.trans[4] = s.position.x;
				s.trans[5] = s.position.y;
			}
			
			v1 = transformBy2DMatrix(v1, s.trans);
			
		}
		else // no skew
		{
			if(s.trans == null)
			{
				
				float[] scl = new float[4];
				scl[0] = s.scale.x; scl[1] = 0; scl[2] = 0; scl[3] = s.scale.y;
				
				float[] rotate = new float[4];
				float r = -s.rotation / 180 * Mathf.PI ;
				
				rotate[0] = Mathf.Cos(r);
				rotate[1] = -Mathf.Sin(r);
				rotate[2] = Mathf.Sin(r);
				rotate[3] = Mathf.Cos(r);
				
				s.trans = matrixMult(rotate, scl);
				s.trans[4] = s.position.x;
				s.trans[5] = s.position.y;
			}
				
			v1 = transformBy2DMatrix(v1, s.trans);
		}
		
	
		
		v1 = transformBy2DMatrix(v1,masterTrans);
		
		return v1;
	}
	
	
	/// <summary>
	/// Computes x' = a*x + b*y + tx and y' = c*x + d*y + ty. A null matrix acts as the identity.
	/// </summary>
	public static Vector2 transformBy2DMatrix(Vector2 vec, float[] matrix)
	{
		if(matrix == null)
			matrix = getIdentity();
		
		Vector2 vec2 = new Vector2();
		vec2.x = matrix[0] * vec.x + matrix[1] * vec.y + matrix[4];
		vec2.y = matrix[2] * vec.x + matrix[3] * vec.y + matrix[5];		
		return vec2;
	}

	/// <summary>
	/// Multiplies the 2x2 parts. The translation is filled only when both inputs have six entries,
	/// and it is ma's translation mapped through mb; otherwise it stays zero.
	/// </summary>
	public static float[] matrixMult(float[] ma, float[] mb)
	{
		float[] matrix = new float[6];
		matrix[0] = ma[0] * mb[0] + ma[1] * mb[2];
		matrix[1] = ma[0] * mb[1] + ma[1] * mb[3];
		matrix[2] = ma[2] * mb[0] + ma[3] * mb[2];
		matrix[3] = ma[2] * mb[1] + ma[3] * mb[3];
		
		if(ma.Length > 4 && mb.Length > 4)
		{
			Vector2 tempMat = new Vector2(ma[4],ma[5]);
			tempMat = transformBy2DMatrix(tempMat,mb);
			matrix[4] = tempMat.x;
			matrix[5] = tempMat.y;
		}
		return matrix;
	}
	
	/// <summary>
	/// Returns [1, 0, 0, 1, 0, 0], which leaves points unchanged.
	/// </summary>
	public static float[] getIdentity()
	{
		float[] matrix = new float[6];
		matrix[0] = matrix[3] = 1.0f;
		
		return matrix;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Keeps only characters with codes below 127, so accented letters and DEL are removed.
	/// </summary>
	protected string makeNameValid(string nam)
	{
		
		char[] chars = nam.ToCharArray();
		string ret = "";
		
		for(int i=0;i<chars.Length;i++){
			if(chars[i] < 127){
				ret += chars[i];
			}
				
		}
		return ret;
	}
	
	
}
