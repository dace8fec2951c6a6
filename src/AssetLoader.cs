/*
 * Finds PNG files in the sprite directory, decodes each into a point-filtered texture and
 * registers it with the Futile atlas manager under its file name without the extension.
 */
using System.IO;
using UnityEngine;


namespace ChallengeRequestsVol1;

internal class AssetLoader
{
    public const string ATLASES_DIR = "mrv_atlases";
    public const string SPRITES_DIR = "mrv_sprites";

    public static void LoadAssets()
    {
        LoadSprites();
    
    }

    public static void LoadSprites()
    {
        string[] files = AssetManager.ListDirectory(SPRITES_DIR, false, false, false);
        foreach (string file in files)
        {
            // The extension is lowercased before the comparison, so .PNG and .Png files are loaded
            // too.
            if (Path.GetExtension(file).ToLower() != ".png") continue;
            
            var name = Path.GetFileNameWithoutExtension(file);
            var texture = FileToTexture2D(file);
            
            if (texture == null) continue;
            Futile.atlasManager.LoadAtlasFromTexture(name, texture, false);
        }
    }

    public static Texture2D FileToTexture2D(string filePath)
    {
        var fileData = File.ReadAllBytes(filePath);
        
        var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false)
        {
            anisoLevel = 0,
            filterMode = FilterMode.Point,
        };
        // LoadImage resizes the 0x0 texture to the decoded image; undecodable data makes this
        // method return null, and LoadSprites then skips that file.
        if (!texture.LoadImage(fileData)) return null;
        
        return texture;
    }
}
