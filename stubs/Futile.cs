// Stand-in for Futile, the game's 2D sprite layer: nodes, containers, sprites, meshes, labels,
// shaders and the atlas manager. Nothing is rendered; the nodes keep what the mod sets.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In this stub the class is only a static holder for the atlas manager. In Futile it is a
/// MonoBehaviour that also owns the stage and runs the drawing.
/// </summary>
public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
}

public class FAtlasElement
{
    public string name;
    public Rect sourceRect;
    public FAtlas atlas;
}

public class FAtlas
{
    public string name;
    public Texture texture;
    public List<FAtlasElement> elements = new List<FAtlasElement>();
}

public class FAtlasManager
{
    private readonly Dictionary<string, FAtlas> atlases = new Dictionary<string, FAtlas>();
    private readonly Dictionary<string, FAtlasElement> elements = new Dictionary<string, FAtlasElement>();

    public FAtlasManager()
    {
        // The game's own elements that the mod names.
        AddSingle("Futile_White", 16f, 16f, null);
        AddSingle("SmallSpear", 4f, 30f, null);
    }

    private FAtlas AddSingle(string name, float width, float height, Texture texture)
    {
        var atlas = new FAtlas { name = name, texture = texture };
        var element = new FAtlasElement { name = name, sourceRect = new Rect(0f, 0f, width, height), atlas = atlas };
        atlas.elements.Add(element);
        atlases[name] = atlas;
        elements[name] = element;
        return atlas;
    }

    /// <summary>A texture becomes a one-element atlas under the given name.</summary>
    public FAtlas LoadAtlasFromTexture(string name, Texture texture, bool textureFromAsset) => AddSingle(name, texture.width, texture.height, texture);

    public bool DoesContainAtlas(string name) => atlases.ContainsKey(name);

    public FAtlas GetAtlasWithName(string name) => atlases.TryGetValue(name, out var a) ? a : null;

    public void UnloadImage(string name)
    {
        if (!atlases.TryGetValue(name, out var atlas)) return;
        foreach (var e in atlas.elements) elements.Remove(e.name);
        atlases.Remove(name);
    }

    public FAtlasElement GetElementWithName(string name)
    {
        if (elements.TryGetValue(name, out var e)) return e;
        // In this stub an unknown name throws KeyNotFoundException. Futile throws its own
        // FutileException, which names the missing element.
        throw new KeyNotFoundException("Futile: no element named " + name);
    }
}

public class FShader
{
    public string name;
    public FShader(string name) { this.name = name; }
    public static FShader defaultShader = new FShader("Basic");
}

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f, alpha = 1f, anchorX = 0.5f, anchorY = 0.5f;
    public bool isVisible = true;
    public FContainer container;

    public float scale { get => scaleX; set { scaleX = value; scaleY = value; } }

    public void RemoveFromContainer() => container?.RemoveChild(this);

    public void MoveToBack()
    {
        if (container == null) return;
        container.children.Remove(this);
        container.children.Insert(0, this);
    }
}

public class FContainer : FNode
{
    public List<FNode> children = new List<FNode>();

    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }

    public void RemoveChild(FNode node)
    {
        if (children.Remove(node)) node.container = null;
    }
}

public class FFacetNode : FNode
{
    public FShader shader = FShader.defaultShader;
}

public class FSprite : FFacetNode
{
    public Color color = Color.white;
    public FAtlasElement element;

    public FSprite(string elementName, bool returnNullsForSprites = true) : this(Futile.atlasManager.GetElementWithName(elementName), returnNullsForSprites) { }

    public FSprite(FAtlasElement element, bool returnNullsForSprites = true) { this.element = element; }

    public float width => element.sourceRect.width * scaleX;
    public float height => element.sourceRect.height * scaleY;
}

public class TriangleMesh : FSprite
{
    public struct Triangle
    {
        public int a, b, c;
        public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
    }

    public Triangle[] triangles;
    public bool customColor;
    public Vector2[] vertices;
    public Color[] verticeColors;

    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor, bool atlasedImage = false) : base(elementName)
    {
        this.triangles = triangles;
        this.customColor = customColor;
        int count = 0;
        foreach (var t in triangles) count = System.Math.Max(count, System.Math.Max(t.a, System.Math.Max(t.b, t.c)) + 1);
        vertices = new Vector2[count];
        verticeColors = customColor ? new Color[count] : new Color[0];
    }

    public void MoveVertice(int index, Vector2 pos) => vertices[index] = pos;

    /// <summary>A strip of quads: four vertices a quad, two triangles each, one colour a vertex.</summary>
    public static TriangleMesh MakeLongMesh(int segments, bool pointyTip, bool customColor)
    {
        // This stub ignores pointyTip, so the last segment keeps all four vertices. In the game,
        // pointyTip makes the strip end in a single tip vertex.
        var tris = new List<Triangle>();
        for (int i = 0; i < segments; i++)
        {
            int v = i * 4;
            tris.Add(new Triangle(v, v + 1, v + 2));
            tris.Add(new Triangle(v + 1, v + 2, v + 3));
        }
        return new TriangleMesh("Futile_White", tris.ToArray(), customColor);
    }
}

public class FLabel : FFacetNode
{
    public string text;
    public Color color = Color.white;
    /// <summary>
    /// This stub ignores fontName and looks up no font. Futile's FLabel fetches its font from the
    /// atlas manager and fails on a font name it lacks.
    /// </summary>
    public FLabel(string fontName, string text) { this.text = text; }
}
