/*
 * Keeps one UIAtlas per texture name, each cloned from a template atlas with its own material, and
 * saves PNG copies of textures in an FBCache folder under the app cache path. GetAtlasCheckCache
 * checks the in-memory map first, then loads the PNG from disk and builds an atlas for it through
 * GetAtlas.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIAtlasPool : MonoBehaviour {	
    public static UIAtlasPool Instance;
    public UIAtlas			  template;
    
    private IDictionary<string, UIAtlas> map 
        = new Dictionary<string, UIAtlas>();

    private static Notify notify = null;
    
	void Awake() 
    {
        if(notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }
        // The last pool to wake becomes the static instance.
        Instance = this;
    }

    public static  void SavePhotoToCache(Texture t)
    {
        string dir = GetCachedDirectoryName();

        if (DMUtils.CheckAndCreateFolder(GetCachedDirectoryName()))
        {
            try
            {
                string file =  GetCachedFileName(t.name);
                // An existing file of the same name is deleted first, so the new texture replaces
                // it.
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }

                DMUtils.SaveTextureToFile((Texture2D)t , file);
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, through the notify created in Awake.
                notify.Error("create cache dir Exception " + ex);
            }
            
        }

        

    }

    public UIAtlas GetAtlas(Texture t)
    {
        if (map.ContainsKey(t.name))
        {
            UIAtlas atlas = map[t.name];
            // A reused atlas is rebound to the given texture, so a newer texture with the same
            // name replaces the old image.
            atlas.spriteMaterial.SetTexture("_MainTex", t);
            return atlas;
        }
        else
        {
            UIAtlas atlas 
                = (Instantiate(template.gameObject) as GameObject).GetComponent<UIAtlas>();
            // A new material from the same shader keeps each atlas from sharing the template's
            // texture.
            atlas.spriteMaterial = new Material(atlas.spriteMaterial.shader); 
            atlas.transform.parent = transform;
            atlas.spriteMaterial.SetTexture("_MainTex", t);
            UIAtlas.Sprite sprite = atlas.GetSprite("leaderboard_user");
            // The template sprite is stretched over the whole texture, e.g. a 128x128 texture
            // gives rects at (0,0) of size 128x128.
            sprite.inner = new  Rect(0, 0, t.width, t.height);
            sprite.outer = new Rect(0, 0, t.width, t.height);
            atlas.MarkAsDirty();
            
            map.Add(t.name, atlas);
            return atlas;
        }
    }

    public static string GetCachedDirectoryName()
    {
        return DMUtils.GetAppDataPathCache() +
                    System.IO.Path.DirectorySeparatorChar + 
                    "FBCache";
    }

    public static string GetCachedFileName(string tname)
    {
        return  GetCachedDirectoryName() +
                   System.IO.Path.DirectorySeparatorChar +
                   tname + ".png";
    }

    public UIAtlas GetAtlasCheckCache(string tname)
    {
        //check cached first
        if (map.ContainsKey(tname))
        {
            return map[tname];
        }
        
        //check cached file.
        string cachedFileName = GetCachedFileName(tname);

        Texture2D t = DMUtils.LoadTextureFromFile(cachedFileName, 4, 4);
        if (t == null)
        {
            return null;
        }
        // The name is set so that GetAtlas stores the atlas under the same key checked above.
        t.name = tname;
        return GetAtlas(t);
    }
}
