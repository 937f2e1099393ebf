// The performance test scene (src/Assets/PerfomanceTest, `host --bench`): a grid of meshes in a container, three lights,
// the FPS counter's label, and a button for each of BenchCOntroller's material and light switches.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

/// <summary>
/// Builds the benchmark scene entirely in code: a camera, the controller with its twelve materials,
/// a 10 x 10 grid of meshes, three lights, and a canvas with the FPS label and one button per
/// controller handler.
/// </summary>
public static class BenchScene
{
    public static void Load()
    {
        // Everything created between this call and Engine.EndScene makes up the scene, so all of
        // the controller's fields are assigned before it ends.
        Engine.BeginScene();

        var camGo = new GameObject("MainCamera");
        camGo.tag = "MainCamera";
        camGo.AddComponent<Camera>();
        // The camera stands 6 up and 12 back from the grid's centre and tilts 25 degrees down to
        // look at it.
        camGo.transform.position = new Vector3(0f, 6f, -12f);
        camGo.transform.rotation = Quaternion.Euler(25f, 0f, 0f);

        // Each material is built from the shader found by that name.
        var bench = new GameObject("BenchController").AddComponent<BenchCOntroller>();
        bench.matStandart = Mat("Standard");
        bench.matStandartFade = Mat("Standard (Fade)");
        bench.matLegacyVertex = Mat("Legacy Shaders/VertexLit");
        bench.matLegacyDiffuse = Mat("Legacy Shaders/Diffuse");
        bench.matMobileDiffuse = Mat("Mobile/Diffuse");
        bench.matMobileVErtex = Mat("Mobile/VertexLit");
        bench.matMobileVertexDir = Mat("Mobile/VertexLit (Only Directional Lights)");
        bench.matStandartEmission = Mat("Standard (Emission)");
        bench.matLegacyEmission = Mat("Legacy Shaders/Self-Illumin/Diffuse");
        bench.matVertexLitFade = Mat("Legacy Shaders/Transparent/VertexLit");
        bench.matVertexOpt = Mat("Custom/VertexLitOptimized");
        bench.matDiffuseOpt = Mat("Custom/DiffuseOptimized");

        bench.container = new GameObject("container");
        // The loop creates 100 meshes under the container. Subtracting 4.5 centres the grid on the
        // container's origin: x = 0 sits at -4.5 and x = 9 at 4.5.
        for (int x = 0; x < 10; x++)
            for (int z = 0; z < 10; z++)
            {
                var mesh = new GameObject("mesh_" + x + "_" + z);
                mesh.transform.SetParent(bench.container.transform, false);
                mesh.transform.localPosition = new Vector3(x - 4.5f, 0f, z - 4.5f);
                mesh.AddComponent<MeshFilter>();
                // Every mesh starts with the one shared Standard material object.
                mesh.AddComponent<MeshRenderer>().sharedMaterial = bench.matStandart;
            }

        // Light1 is forced to per-pixel lighting, while Light2 and LightDir leave the choice to
        // Unity.
        bench.Light1 = Lamp("Light1", new Vector3(-3f, 2f, 0f), LightRenderMode.ForcePixel);
        bench.Light2 = Lamp("Light2", new Vector3(3f, 2f, 0f), LightRenderMode.Auto);
        bench.LightDir = Lamp("LightDir", new Vector3(0f, 10f, 0f), LightRenderMode.Auto);
        // LightDir is created like the other lamps and then made directional, so its rotation sets
        // the light's direction and its position does not.
        bench.LightDir.type = LightType.Directional;
        bench.LightDir.transform.rotation = Quaternion.Euler(50f, -30f, 0f);

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        var fps = Panel(canvas.transform, "lbl_fps");
        fps.AddComponent<Text>();
        bench.fpsCounter = fps.AddComponent<FPSCounter>();

        // Each key becomes a button's GameObject name, and each value becomes the handler that
        // button's click calls.
        var buttons = new Dictionary<string, UnityAction>
        {
            { "btn_standart", bench.OnStandart }, { "btn_standart_fade", bench.OnStandartFade },
            { "btn_legacy_vertex", bench.OnLegacyVertex }, { "btn_legacy_vertex_fade", bench.OnLegacyVertexFade },
            { "btn_legacy_diff", bench.OnLegacyDiff }, { "btn_mobile_diff", bench.OnMobileDiff },
            { "btn_mobile_vertex", bench.OnMobileVertex }, { "btn_mobile_vertex_dir", bench.OnMobileVertexDir },
            { "btn_standart_emission", bench.OnStandartEmission }, { "btn_legacy_emission", bench.OnLegacyEmission },
            { "btn_diff_opt", bench.OnDiffOpt }, { "btn_vert_opt", bench.OnVertOpt },
            { "btn_important", bench.OnImportant }, { "btn_light1", bench.OnFirst }, { "btn_light2", bench.OnSecond }, { "btn_light_dir", bench.OnDir },
        };
        foreach (var b in buttons)
        {
            var go = Panel(canvas.transform, b.Key);
            go.AddComponent<Image>();
            go.AddComponent<Button>().onClick.AddListener(b.Value);
            // The caption is the handler's method name without its first two characters, so
            // OnStandartFade shows as "StandartFade".
            Panel(go.transform, "caption").AddComponent<Text>().text = b.Value.Method.Name.Substring(2);
        }

        Engine.EndScene();
    }

    static Material Mat(string shader)
    {
        // The material takes its shader's path as its name.
        return new Material(Shader.Find(shader)) { name = shader };
    }

    static Light Lamp(string name, Vector3 position, LightRenderMode mode)
    {
        var light = new GameObject(name).AddComponent<Light>();
        light.transform.position = position;
        light.renderMode = mode;
        return light;
    }

    static GameObject Panel(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = LayerMask.NameToLayer("UI");
        // Passing false keeps the new object's local transform values instead of its world
        // position.
        go.transform.SetParent(parent, false);
        return go;
    }
}
