/*
 * Extends CustomTrail with its own LateUpdate that keeps the same section sampling and expiry but
 * emits four vertices per section: a base edge spread along upDir by Width and a second edge
 * raised along the transform's up axis by Height. Four triangles link each pair of neighbouring
 * sections, and no UV flipping is done.
 */
using UnityEngine;

public class CustomTrailVolume : CustomTrail
{
    public float Width = 1.0f;
    protected float halfWidth;
    public float Height = 1.0f;
    protected float halfHeightVol;

    /// <summary>
    /// Half sizes are computed once here; later changes to Width or Height take effect only when
    /// IsSizeChanges is set.
    /// </summary>
    void Awake()
    {
        halfHeightVol = Height / 2;
        halfWidth = Width / 2;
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
        if (sections.Count < 2) return;
        if (IsSizeChanges)
        {
            halfHeightVol = Height / 2;
            halfWidth = Width / 2;
        }
        // Four vertices per section: 3 sections give 12 vertices and (3-1)*4*3 = 24 triangle
        // indices.
        int count = sections.Count * 4;

        bool recalculate = vertices == null || (vertices.Length != count);
        if (!recalculate) { }
        else
        {
            vertices = new Vector3[count];
            colors = new Color[count];
            uv = new Vector2[count];
            triangles = new int[(sections.Count - 1) * 4 * 3];
        }

        TronTrailSection currentSection = sections[0];


        var inverse = GetComponent<Transform>().worldToLocalMatrix;
        var right = transform.rotation * Quaternion.AngleAxis(-90, Vector3.right) * Vector3.right;

        for (int i = 0; i < sections.Count; i++)
        {
            currentSection = sections[i];

            float time2 = 0;
            if (i != 0) time2 = Mathf.Clamp01((Time.time - currentSection.time) / this.time);


            Vector3 output = currentSection.upDir;
            // The raise direction is the object's current up axis, applied to every section,
            // unlike upDir, which was stored when each section was sampled.
            right = transform.rotation * Vector3.up;
            // Vertices 0 and 1 lie at point minus and plus upDir*halfWidth; vertices 2 and 3 are
            // those same points moved by right*halfHeightVol.
            vertices[i * 4] = inverse.MultiplyPoint(currentSection.point - output * halfWidth);
            vertices[i * 4 + 1] = inverse.MultiplyPoint(currentSection.point + output * halfWidth);
            vertices[i * 4 + 2] = inverse.MultiplyPoint(currentSection.point + (-output * halfWidth + right * halfHeightVol));
            vertices[i * 4 + 3] = inverse.MultiplyPoint(currentSection.point + (output * halfWidth + right * halfHeightVol));

            // U follows section age as in CustomTrail; V runs 0 to 1 across the base edge and 1 to
            // 0 on the raised edge.
            uv[i * 4] = new Vector2(time2, 0);
            uv[i * 4 + 1] = new Vector2(time2, 1);
            uv[i * 4 + 2] = new Vector2(time2, 1);
            uv[i * 4 + 3] = new Vector2(time2, 0);

            Color color = Color.Lerp(startColor, endColor, time2);
            colors[i * 4] = color;
            colors[i * 4 + 1] = color;
            colors[i * 4 + 2] = color;
            colors[i * 4 + 3] = color;
        }
        // Per pair of sections, triangles (4i,4i+1,4i+4) and (4i+4,4i+1,4i+5) join the two base
        // edges, while (4i,4i+2,4i+4) and (4i+5,4i+1,4i+3) each add one raised vertex of the
        // earlier section.
        for (int i = 0; i < triangles.Length / 12; i++)
        {
            triangles[i * 12] = i * 4;
            triangles[i * 12 + 1] = i * 4 + 1;
            triangles[i * 12 + 2] = i * 4 + 4;

            triangles[i * 12 + 3] = i * 4 + 4;
            triangles[i * 12 + 4] = i * 4 + 1;
            triangles[i * 12 + 5] = i * 4 + 5;

            triangles[i * 12 + 6] = i * 4;
            triangles[i * 12 + 7] = i * 4 + 2;
            triangles[i * 12 + 8] = i * 4 + 4;

            triangles[i * 12 + 9] = i * 4 + 5;
            triangles[i * 12 + 10] = i * 4 + 1;
            triangles[i * 12 + 11] = i * 4 + 3;

        }

        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }
}
