/*
 * Drives a rendering benchmark. UI buttons call its On* methods, which either assign one material
 * to every Renderer under container or toggle or reconfigure one of three lights. Every switch
 * resets the FPS counter's average, so each reading covers only the current setup. Awake fixes the
 * quality level and frame cap before measuring begins. Renderers are collected once in Start, so
 * the On* handlers only work after Start has run and only affect renderers that existed then.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

public class BenchCOntroller : MonoBehaviour
{
    public GameObject container;
    /// <summary>
    /// Filled once in Start from container and its children. Renderers added later are never
    /// switched.
    /// </summary>
    private Renderer[] meshes;
    public Material matStandart;
    public Material matStandartFade;
    public Material matLegacyVertex;
    public Material matLegacyDiffuse;
    public Material matMobileDiffuse;
    public Material matMobileVErtex;
    public Material matMobileVertexDir;
    public Material matStandartEmission;
    public Material matLegacyEmission;
    public Material matVertexLitFade;
    public Material matVertexOpt;
    public Material matDiffuseOpt;
    public Light Light1;
    public Light Light2;
    public Light LightDir;
    public FPSCounter fpsCounter;

    void Awake()
    {
        // Quality level 1 is the second entry in the project's quality settings list.
        QualitySettings.SetQualityLevel(1);
        // With the frame rate capped at 120, averages above that value cannot appear.
        Application.targetFrameRate = 120;
    }

    void Start()
    {
        meshes = container.GetComponentsInChildren<Renderer>();
        fpsCounter.ResetAvg();
    }

    public void OnStandart()
    {
        foreach (var m in meshes)
        {
            // Every renderer under container gets the same material, so each measurement compares
            // a single shader across the whole scene.
            m.material = matStandart;
        }
        // Clears the running average so frames rendered with the old material do not count toward
        // the new reading.
        fpsCounter.ResetAvg();
    }
    public void OnStandartFade()
    {
        foreach (var m in meshes)
        {
            m.material = matStandartFade;
        }
        fpsCounter.ResetAvg();
    }
    public void OnLegacyVertex()
    {
        foreach (var m in meshes)
        {
            m.material = matLegacyVertex;
        }
        fpsCounter.ResetAvg();
    }
    public void OnLegacyVertexFade()
    {
        foreach (var m in meshes)
        {
            m.material = matVertexLitFade;
        }
        fpsCounter.ResetAvg();
    }
    public void OnLegacyDiff()
    {
        foreach (var m in meshes)
        {
            m.material = matLegacyDiffuse;
        }
        fpsCounter.ResetAvg();
    }
    public void OnMobileDiff()
    {
        foreach (var m in meshes)
        {
            m.material = matMobileDiffuse;
        }
        fpsCounter.ResetAvg();
    }
    public void OnMobileVertex()
    {
        foreach (var m in meshes)
        {
            m.material = matMobileVErtex;
        }
        fpsCounter.ResetAvg();
    }

    /// <summary>
    /// Starts as true, so the first OnImportant call switches Light1 to vertex lighting.
    /// </summary>
    bool important = true;
    public void OnImportant()
    {
        important = !important;
        // ForcePixel lights Light1 per pixel and ForceVertex lights it per vertex; the toggle
        // measures the cost difference between the two.
        Light1.renderMode = important ? LightRenderMode.ForcePixel : LightRenderMode.ForceVertex;
        fpsCounter.ResetAvg();
    }

    public void OnSecond()
    {
        // Turning a light on or off changes how many lights each renderer must process.
        Light2.enabled = !Light2.enabled;
        fpsCounter.ResetAvg();
    }

    public void OnFirst()
    {
        Light1.enabled = !Light1.enabled;
        fpsCounter.ResetAvg();
    }

    public void OnDir()
    {
        LightDir.enabled = !LightDir.enabled;
        fpsCounter.ResetAvg();
    }

    public void OnMobileVertexDir()
    {
        foreach (var m in meshes)
        {
            m.material = matMobileVertexDir;
        }
        fpsCounter.ResetAvg();
    }
    public void OnStandartEmission()
    {
        foreach (var m in meshes)
        {
            m.material = matStandartEmission;
        }
        fpsCounter.ResetAvg();
    }
    public void OnLegacyEmission()
    {
        foreach (var m in meshes)
        {
            m.material = matLegacyEmission;
        }
        fpsCounter.ResetAvg();
    }
    public void OnDiffOpt()
    {
        foreach (var m in meshes)
        {
            m.material = matDiffuseOpt;
        }
        fpsCounter.ResetAvg();
    }
    public void OnVertOpt()
    {
        foreach (var m in meshes)
        {
            m.material = matVertexOpt;
        }
        fpsCounter.ResetAvg();
    }
}
