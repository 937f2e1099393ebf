// Placeholder skin prefabs, their levels and theme, registered with Resources as the game loads them:
// "Skins/<name>" (and "Skins/Update1/<name>" for ids over 1000, SkinsManager.GetPrefabForGame), the Player's LevelPath and ThemePath.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Skins
{
    /// <summary>
    /// Id and name of the one skin that Specs ties to these constants rather than to literals.
    /// </summary>
    public const int ScenePlayerID = 1;
    public const string ScenePlayerName = "Cube";
    public const string Theme = "Themes/Default";
    public const string Endless = "Levels/Endless";

    /// <summary>
    /// One row of skin data that Make copies onto a Player.
    /// </summary>
    class Spec
    {
        public string Name, Label, Level;
        public int ID, Weight, Order;
        public SkinRating Rating;
        public SkinRarity Rarity;
        public bool Hidden, Night;
    }

    /// <summary>
    /// Make finds a row by ID with First, so IDs must be unique. Register walks the rows in array
    /// order. Daily has Weight 0, so SkinRandomizer.Init would leave it out of the drop candidates.
    /// </summary>
    static readonly Spec[] Specs =
    {
        new Spec { Name = "Rookie", ID = 300, Label = "Rookie", Rating = SkinRating.Normal, Rarity = SkinRarity.Common, Weight = 1, Order = 0, Level = "Levels/Tutorial" },
        new Spec { Name = ScenePlayerName, ID = ScenePlayerID, Label = "Cube", Rating = SkinRating.Normal, Rarity = SkinRarity.Common, Weight = 10, Order = 1, Level = "Levels/Level1" },
        new Spec { Name = "Shark", ID = 2, Label = "Shark", Rating = SkinRating.Hard, Rarity = SkinRarity.Rare, Weight = 6, Order = 2, Level = "Levels/Level2" },
        new Spec { Name = "Comet", ID = 3, Label = "Comet", Rating = SkinRating.Normal, Rarity = SkinRarity.Rare, Weight = 6, Order = 3, Level = "Levels/Level1" },
        new Spec { Name = "Rocket", ID = 4, Label = "Rocket", Rating = SkinRating.Extreme, Rarity = SkinRarity.Epic, Weight = 3, Order = 4, Level = "Levels/Level3", Night = true },
        new Spec { Name = "Dragon", ID = 5, Label = "Dragon", Rating = SkinRating.Hard, Rarity = SkinRarity.Legendary, Weight = 1, Order = 5, Level = Endless },
        new Spec { Name = "Daily", ID = 1015, Label = "Daily", Rating = SkinRating.Normal, Rarity = SkinRarity.Common, Weight = 0, Order = 100, Level = "Levels/Daily/Daily1", Hidden = true },
    };

    public static readonly string[] DailyLevels = { "Levels/Daily/Daily1", "Levels/Daily/Daily2" };
    /// <summary>
    /// Keys are the level resource paths. The asset name is the text after the last slash. Endless
    /// is not listed, so it gets no Level component.
    /// </summary>
    static readonly Dictionary<string, int> LevelLengths = new Dictionary<string, int>
    {
        { "Levels/Tutorial", 40 }, { "Levels/Level1", 60 }, { "Levels/Level2", 80 }, { "Levels/Level3", 100 },
        { "Levels/Daily/Daily1", 50 }, { "Levels/Daily/Daily2", 50 },
    };

    // The registered levels (short ones), for the gameplay prefabs to fill with blocks.
    public static readonly List<Level> Levels = new List<Level>();

    // Called by Scene.Load between Engine.BeginScene and Engine.EndScene.
    public static void Register()
    {
        // Empties the list first, so calling Register again does not keep the earlier call's
        // levels.
        Levels.Clear();
        // A single theme object serves every skin, since Make sets each ThemePath to Theme.
        var theme = Engine.Asset("Default", typeof(Theme));
        Resources.Register(Theme, theme);
        // an endless run: the path loads an asset with no Level (Player.LoadAssets loads both of a skin's paths)
        Resources.Register(Endless, Engine.Asset("Endless"));
        foreach (var kv in LevelLengths)
        {
            // For example, "Levels/Daily/Daily1" gives the asset name "Daily1" and
            // "Levels/Tutorial" gives "Tutorial".
            var level = Engine.Asset(kv.Key.Substring(kv.Key.LastIndexOf('/') + 1), typeof(Level)).GetComponent<Level>();
            level.Length = kv.Value;
            // An empty array rather than null, so code that walks Blocks finds nothing to place.
            level.Blocks = new BlockConfig[0];
            Levels.Add(level);
            Resources.Register(kv.Key, level.gameObject);
        }
        foreach (var spec in Specs)
        {
            var skin = Make(spec.Name, spec.ID, asset: true);
            // Daily (id 1015) goes to "Skins/Update1/Daily", and Cube (id 1) goes to "Skins/Cube".
            Resources.Register("Skins/" + (spec.ID > 1000 ? "Update1/" : "") + spec.Name, skin.gameObject);
        }
    }

    // A Player as the skin prefabs are made: Visual, Trails, a death ParticleSystem, BoxCollider, Rigidbody, Animator.
    public static Player Make(string name, int id, bool asset)
    {
        // Throws InvalidOperationException for an id missing from Specs. The name argument names
        // the object, while the material takes spec.Name.
        var spec = Specs.First(s => s.ID == id);
        // With asset true the object comes from Engine.Asset; otherwise it is a plain new
        // GameObject.
        var go = asset ? Engine.Asset(name) : new GameObject(name);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Players");
        var box = go.AddComponent<BoxCollider>();
        // A 0.8 cube centred 0.4 up: its bottom face sits at the pivot, since 0.4 - 0.4 = 0.
        box.center = new Vector3(0f, 0.4f, 0f);
        box.size = new Vector3(0.8f, 0.8f, 0.8f);
        // Gravity is off on the body.
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<AudioSource>();
        var anim = go.AddComponent<Animator>();
        anim.runtimeAnimatorController = new RuntimeAnimatorController(
            Scene.Anim("Idle", 1f), Scene.Anim("Moving", 0.5f), Scene.Anim("TurnLeft", 0.2f), Scene.Anim("TurnRight", 0.2f), Scene.Anim("Flying", 0.5f));
        var p = go.AddComponent<Player>();

        var visual = Scene.Child(go.transform, "Visual");
        visual.AddComponent<MeshFilter>();
        visual.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Legacy Shaders/Diffuse")) { name = spec.Name };
        var trails = Scene.Child(go.transform, "Trails");
        Scene.Child(trails.transform, "Trail").AddComponent<TrailRenderer>();
        var death = Scene.Child(go.transform, "DeathParticles").AddComponent<ParticleSystem>();
        Scene.Child(go.transform, "Light").AddComponent<Light>();
        Scene.Child(go.transform, "LavaEffect").AddComponent<ParticleSystem>();

        p.ID = id;
        p.Label = spec.Label;
        p.Rating = spec.Rating;
        p.Rarity = spec.Rarity;
        p.DropWeight = spec.Weight;
        p.SortingOrder = spec.Order;
        p.IsHidden = spec.Hidden;
        p.LevelPath = spec.Level;
        p.ThemePath = Theme;
        p.TrailsContainer = trails.transform;
        // The one death ParticleSystem is assigned to both this field and AnimationParcticleSys.
        p.DeathParticleSystem = death;
        p.AnimationParcticleSys = death;
        // Only Rocket sets Night, which gives the Night environment and the dark camera
        // background; every other skin gets Day and the light blue.
        p.env = spec.Night ? EnvironmentType.Night : EnvironmentType.Day;
        p.CameraBackground = spec.Night ? new Color(0.05f, 0.05f, 0.12f, 1f) : new Color(0.55f, 0.75f, 0.95f, 1f);
        // Sets the field by name through Scene.Set, with the index list as a string.
        Scene.Set(p, "ColorSchemasIndices", "0,1,2");
        return p;
    }
}
