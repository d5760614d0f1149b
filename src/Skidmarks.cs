/*
 * Builds one skid-mark mesh from a ring buffer of mark sections. Callers add points with
 * AddSkidMark and pass the index it returned last time to chain a segment, and each chained pair
 * becomes one quad. LateUpdate rebuilds the whole mesh from the buffer only when something
 * changed, and at most once per updateInterval milliseconds. Older quads fade out as the buffer
 * wraps.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class Skidmarks : MonoBehaviour
{
    public int maxMarks     = 1024;
    public float groundOffset = 0.02f;
    public float minDistance  = 0.1f;
    /// <summary>
    /// Milliseconds between mesh rebuilds, compared against timer, which adds up frame time in
    /// milliseconds.
    /// </summary>
    public int updateInterval;

    private int timer = 0;
    private int indexShift;
    /// <summary>
    /// Count of all marks ever added; the next mark goes into slot numMarks % maxMarks.
    /// </summary>
    private int numMarks;
    public class markSection
    {
        public Vector3 pos = Vector3.zero;
        public Vector3 normal = Vector3.zero;
        public Vector4 tangent = Vector4.zero;
        public Vector3 posl = Vector3.zero;
        public Vector3 posr = Vector3.zero;
        public float intensity;
        public int lastIndex;
    }
    private markSection[] skidmarks;
    private bool updated;

    void Awake()
    {
        skidmarks = new markSection[maxMarks];
        for (int i = 0; i < maxMarks; i++)
            skidmarks[i] = new markSection();
        MeshFilter filter = GetComponent <MeshFilter>();
        if (filter.mesh == null)
            filter.mesh = new Mesh();
    }

    /// <summary>
    /// Returns the running index of the new mark, or -1 when intensity is negative. Intensity above
    /// 1 is clamped to 1. Pass -1 as lastIndex to start a new strip.
    /// </summary>
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, float width, int lastIndex)
    {
        if (intensity > 1)
            intensity = 1;
        if (intensity < 0)
            return -1;
        markSection curMark = skidmarks[numMarks % maxMarks];
        // The mark is lifted along the surface normal by groundOffset so it sits above the ground.
        curMark.pos = pos + normal * groundOffset;
        curMark.normal = normal;
        curMark.intensity = intensity;
        curMark.lastIndex = lastIndex;
        if (lastIndex != -1)
        {
            markSection lastMark = skidmarks[lastIndex % maxMarks];
            Vector3 dir = curMark.pos - lastMark.pos;
            // The cross product of the travel direction and the normal gives the sideways axis,
            // and the edges sit half the width on each side. For example, a width of 0.4 puts posl
            // and posr 0.2 either side of pos.
            Vector3 perpendicular = Vector3.Cross(dir, normal).normalized;
            curMark.posl = curMark.pos + perpendicular * width * 0.5f;
            curMark.posr = curMark.pos - perpendicular * width * 0.5f;
            curMark.tangent = new Vector4(perpendicular.x, perpendicular.y, perpendicular.z, 1);

            // The first mark of a strip has no direction of its own, so it takes its tangent and
            // edges from the second mark.
            if (lastMark.lastIndex == -1)
            {
                lastMark.tangent = curMark.tangent;
                lastMark.posl = curMark.pos + perpendicular * width * 0.5f;
                lastMark.posr = curMark.pos - perpendicular * width * 0.5f;
            }
        }

        numMarks++;
        updated = true;
        return numMarks - 1;
    }

    public void LateUpdate()
    {
        // Example: with updateInterval 100 at 60 fps, timer gains 17 per frame, reaches 102 after
        // six frames, and the rebuild runs on the seventh frame.
        if (timer < updateInterval)
        {
            timer += Mathf.RoundToInt(Time.deltaTime * 1000);
            return;
        }
        else
        {
            timer = 0;
        }

        if (!updated)
            return;
        updated = false;

        MeshFilter filter = GetComponent <MeshFilter>();
        Mesh mesh = filter.mesh;
        mesh.Clear();

        int activeNum = 0;
        // The first pass counts chained marks whose predecessor is still within the last maxMarks
        // indices, so that the arrays can be sized exactly.
        for (int i = 0; i < numMarks && i < maxMarks; i++)
        {
            if (skidmarks[i].lastIndex != -1 && skidmarks[i].lastIndex > numMarks - maxMarks)
                ++activeNum;
        }
        Vector3[] vertices   = new Vector3[activeNum * 4];
        Vector3[] normals    = new Vector3[activeNum * 4];
        Vector4[] tangents   = new Vector4[activeNum * 4];
        Color[]   colors     = new Color[activeNum * 4];
        Vector2[] uvs        = new Vector2[activeNum * 4];
        int[]     triangles  = new int[activeNum * 6];

        activeNum = 0;
        for (int i = 0; i < numMarks && i < maxMarks; i++)
        {
            if (skidmarks[i].lastIndex != -1 && skidmarks[i].lastIndex > numMarks - maxMarks)
            {
                markSection curr = skidmarks[i];
                markSection last = skidmarks[curr.lastIndex % maxMarks];

                vertices[activeNum * 4] = last.posl;
                vertices[activeNum * 4 + 1] = last.posr;
                vertices[activeNum * 4 + 2] = curr.posl;
                vertices[activeNum * 4 + 3] = curr.posr;

                normals[activeNum * 4] = last.normal;
                normals[activeNum * 4 + 1] = last.normal;
                normals[activeNum * 4 + 2] = curr.normal;
                normals[activeNum * 4 + 3] = curr.normal;

                tangents[activeNum * 4] = last.tangent;
                tangents[activeNum * 4 + 1] = last.tangent;
                tangents[activeNum * 4 + 2] = curr.tangent;
                tangents[activeNum * 4 + 3] = curr.tangent;

                // Alpha ramps from 0 at the oldest surviving predecessor index up to 1 halfway
                // through the buffer. Example: maxMarks 1024 and numMarks 2000 give a range of 976
                // to 1488, so a predecessor at 1232 gets alpha 0.5.
                float quadAlpha = Mathf.InverseLerp(numMarks - maxMarks, numMarks - (maxMarks / 2), curr.lastIndex);
                colors[activeNum * 4] = new Color(0, 0, 0, last.intensity * quadAlpha);
                colors[activeNum * 4 + 1] = new Color(0, 0, 0, last.intensity * quadAlpha);
                colors[activeNum * 4 + 2] = new Color(0, 0, 0, curr.intensity * quadAlpha);
                colors[activeNum * 4 + 3] = new Color(0, 0, 0, curr.intensity * quadAlpha);

                uvs[activeNum * 4] = new Vector2(0, 0);
                uvs[activeNum * 4 + 1] = new Vector2(1, 0);
                uvs[activeNum * 4 + 2] = new Vector2(0, 1);
                uvs[activeNum * 4 + 3] = new Vector2(1, 1);

                // The index order (0,2,1) and (2,3,1) sets the winding of the quad's two
                // triangles.
                triangles[activeNum * 6] = activeNum * 4;
                triangles[activeNum * 6 + 2] = activeNum * 4 + 1;
                triangles[activeNum * 6 + 1] = activeNum * 4 + 2;

                triangles[activeNum * 6 + 3] = activeNum * 4 + 2;
                triangles[activeNum * 6 + 5] = activeNum * 4 + 1;
                triangles[activeNum * 6 + 4] = activeNum * 4 + 3;
                ++activeNum;
            }
        }
        // Vertices are assigned before triangles, because Unity checks triangle indices against
        // the current vertex count.
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.triangles = triangles;
        mesh.colors = colors;
        mesh.uv = uvs;
    }
}
