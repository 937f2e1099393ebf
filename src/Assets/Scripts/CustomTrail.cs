/*
 * Builds a ribbon mesh behind a moving object from a time-limited list of sampled positions. Each
 * LateUpdate drops expired sections, adds one at the front once the object has moved far enough,
 * then rewrites the MeshFilter's mesh with two vertices per section and a quad between neighbours.
 * Colour and the U coordinate follow each section's age, and V can be swapped on a timer.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One sample of the trail: world position, sample time and the world direction the ribbon is
/// spread along there.
/// </summary>
public class TronTrailSection
{
    public Vector3 point;
    public float time;
    public Vector3 upDir;
}

public class CustomTrail : MonoBehaviour
{
    public bool IsSizeChanges;
    public float heightStart = 2.0F;
    protected float halfHeight;
    public float time = 2.0F;
    public bool alwaysUp = false;
    public float minDistance = 0.1F;
    public Color startColor = Color.white;
    public Color endColor = new Color(1, 1, 1, 0);
    public Vector3 DirectionVector;
    public float FlipTime;
    protected float FlipTimer;
    protected bool isFlipped;

    /// <summary>
    /// The newest section sits at index 0 and the oldest at the end, so expiry removes from the
    /// end.
    /// </summary>
    protected List<TronTrailSection> sections = new List<TronTrailSection>();

    protected Mesh mesh;

    protected Vector3[] vertices;
    protected Color[] colors;
    protected Vector2[] uv;
    protected int[] triangles;

    protected void Start()
    {
        sections.Capacity = 50;
        FlipTimer = 0.0f;
        isFlipped = false;

        mesh = GetComponent<MeshFilter>().mesh;
        if (mesh)
            mesh.MarkDynamic();
        halfHeight = heightStart / 2;
    }

    public void Reset()
    {
        FlipTimer = 0.0f;
        isFlipped = false;
        sections.Clear();

        if (mesh != null)
        {
            mesh.Clear();
        }
    }

    void LateUpdate()
    {
        Vector3 position = transform.position;

        float time = Time.time;
        while (sections.Count > 0 && time > sections[sections.Count - 1].time + this.time)
        {
            sections.RemoveAt(sections.Count - 1);
        }

        if (sections.Count == 0 || (sections[0].point - position).sqrMagnitude > minDistance * minDistance)
        {
            TronTrailSection section = new TronTrailSection();
            section.point = position;
            if (alwaysUp)
                section.upDir = Vector3.up;
            else
                section.upDir = transform.TransformDirection(DirectionVector);
            section.time = time;
            sections.Insert(0, section);
        }

        mesh.Clear();
        
        // A quad needs two sections, so the mesh stays empty until then.
        if (sections.Count < 2)
        {
            return;
        }

        int count = sections.Count * 2;

        // Arrays are reallocated only when the section count changes; 3 sections need 6 vertices
        // and (3-1)*2*3 = 12 triangle indices.
        bool recalculate = vertices == null || (vertices.Length != count);
        if (!recalculate)
        {
        }
        else
        {
            vertices = new Vector3[count];
            colors = new Color[count];
            uv = new Vector2[count];

            triangles = new int[(sections.Count - 1) * 2 * 3];
        }
        if (IsSizeChanges)
            halfHeight = heightStart / 2;
        TronTrailSection currentSection = sections[0];

        var inverse = GetComponent<Transform>().worldToLocalMatrix;

        for (int i = 0; i < sections.Count; i++)
        {
            currentSection = sections[i];

            float time2 = 0;
            // Age fraction: with time = 2, a section sampled 1 s ago gives 0.5, so its colour is
            // halfway from startColor to endColor; the newest section always gets 0.
            if (i != 0) time2 = Mathf.Clamp01((Time.time - currentSection.time) / this.time);

            Vector3 output = currentSection.upDir;

            // Offsets are applied along upDir in world space, then converted to this object's
            // local space because the mesh is drawn with its transform.
            vertices[i * 2] = inverse.MultiplyPoint(currentSection.point - output * halfHeight);
            vertices[i * 2 + 1] = inverse.MultiplyPoint(currentSection.point + output * halfHeight);

            uv[i * 2] = new Vector2(time2, isFlipped ? 1 : 0);
            uv[i * 2 + 1] = new Vector2(time2, isFlipped ? 0 : 1);

            Color color = Color.Lerp(startColor, endColor, time2);
            colors[i * 2] = color;
            colors[i * 2 + 1] = color;
        }
        // Quad i joins vertices 2i and 2i+1 of one section with 2i+2 and 2i+3 of the next as two
        // triangles.
        for (int i = 0; i < triangles.Length / 6; i++)
        {
            triangles[i * 6] = i * 2;
            triangles[i * 6 + 1] = i * 2 + 1;
            triangles[i * 6 + 2] = i * 2 + 2;

            triangles[i * 6 + 3] = i * 2 + 2;
            triangles[i * 6 + 4] = i * 2 + 1;
            triangles[i * 6 + 5] = i * 2 + 3;
        }

        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;

        // With a positive FlipTime the V coordinates swap every FlipTime seconds, mirroring the
        // texture across the ribbon.
        if (FlipTime > 0)
        {
            FlipTimer += Time.deltaTime;
            if (FlipTimer > FlipTime)
            {
                FlipTimer = 0;
                isFlipped = !isFlipped;
            }
        }
    }
}
