// Stand-in for ItemAPI, the modding helpers for sprites, fake prefabs and animations. Sprites and
// animation frames are the PNGs embedded in the mod's assembly, 16 pixels a unit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ItemAPI;

public static class SpriteBuilder
{
    /// <summary>
    /// Reads only the PNG header for the size and loads no pixels, whereas ItemAPI builds the
    /// sprite from the whole image.
    /// </summary>
    public static GameObject SpriteFromResource(string spriteName)
    {
        string resource = spriteName.Replace('/', '.') + ".png";
        var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resource));
        var header = new byte[24];
        using (Stream png = assembly.GetManifestResourceStream(resource)) png.ReadExactly(header);
        var o = new GameObject(spriteName.Split('/').Last());
        var sprite = o.AddComponent<tk2dSprite>();
        sprite.spriteName = o.name;
        // PNG width and height, big-endian, from the IHDR chunk.
        sprite.size = new Vector2(header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19], header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23]) / 16;
        return o;
    }
    internal static IEnumerable<string> Frames(string directory)
    {
        string prefix = directory.Replace('/', '.') + ".";
        return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetManifestResourceNames())
            .Where(r => r.StartsWith(prefix) && r.EndsWith(".png") && r.Count(c => c == '.') == prefix.Count(c => c == '.') + 1)
            .Select(r => directory.Split('/').Last() + "/" + r[prefix.Length..^4]).OrderBy(r => r);
    }
}

public static class FakePrefab
{
    public static void MarkAsFakePrefab(GameObject o) => o.fake = true;
    public static GameObject Clone(GameObject original)
    {
        var clone = UnityEngine.Object.Instantiate(original);
        clone.SetActive(false);
        MarkAsFakePrefab(clone);
        UnityEngine.Object.DontDestroyOnLoad(clone);
        return clone;
    }
}

public static class NPCBuilder
{
    public enum AnimationType { Idle }
    public static tk2dSpriteAnimationClip AddAnimation(GameObject obj, string name, string spriteDirectory, int fps, AnimationType type, DirectionalAnimation.DirectionType directionType, DirectionalAnimation.FlipType flipType, tk2dSpriteAnimationClip.WrapMode wrapMode)
    {
        var clip = new tk2dSpriteAnimationClip { name = name, fps = fps, wrapMode = wrapMode, frames = SpriteBuilder.Frames(spriteDirectory).ToList() };
        obj.GetOrAddComponent<tk2dSpriteAnimator>().clips.Add(clip);
        return clip;
    }
}
