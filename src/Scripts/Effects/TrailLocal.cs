 /*
  * Builds a ribbon trail mesh from timed samples of this object's world position. New samples are
  * put at the front of the list, and samples older than time are dropped from the back. Each frame
  * every sample is shifted by how far currentHome moved, so the whole trail travels with it. Each
  * sample then becomes two vertices in local space, faded from startColor to endColor.
  */
 using System.Collections.Generic;
 using UnityEngine;
 
 /// <summary>
 /// One trail sample: its world point, the up direction used for its width, and when it was
 /// recorded.
 /// </summary>
 public class TronTrailSection {
    public Vector3 point;
    public Vector3 upDir;
    public float time;
}
 
 
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TrailLocal : MonoBehaviour {
    public bool alwaysUp;
    private Vector3 point;
    private Vector3 upDir;
    public float height = 2f;
    public float time = 2f;
    public float minDistance = 0.1f;
    public Transform currentHome;
    public Color startColor = Color.white;
    public Color endColor = new Color(1f, 1f, 1f, 0f);
    List<TronTrailSection> sections = new List<TronTrailSection>();
    Vector3 lastHomePosition = Vector3.zero;
    private float halfHeight;
    private Vector3 position;
     
    void Awake() {
        // Computed once, so changing height after Awake has no effect on the width.
        halfHeight = height / 2f;
        gameObject.tag = "Indestructible";
    }
     
    void Start() {
     
    }
     
    void LateUpdate() {
        if (currentHome == null)
            return;
        
        position = transform.position;
        float t = Time.time;
     
        // Oldest samples sit at the end of the list, so trimming from the end removes expired ones
        // first.
        while (sections.Count > 0 && t > sections[sections.Count - 1].time + time)
        {
            sections.RemoveAt(sections.Count - 1);
        }
     
        // Adds a sample only after moving more than minDistance from the newest one; squaring
        // avoids a square root (0.1 becomes 0.01).
        if (sections.Count == 0 || (sections[0].point - position).sqrMagnitude > minDistance*minDistance)
        {
            TronTrailSection s = new TronTrailSection();
            s.point = position;
            if (alwaysUp)
            {
                s.upDir = Vector3.up;
            }
            else
            {
                s.upDir = transform.TransformDirection(Vector3.up);
            }
            s.time = t;
            sections.Insert(0, s);
        }
     

        if (currentHome == null) {
            lastHomePosition = Vector3.zero;
            return;
        }
        // World-space distance currentHome moved since last frame; it is added to every stored
        // point, including the one just added.
        Vector3 motionLocal = currentHome.position - lastHomePosition;
        lastHomePosition = currentHome.position;

        Mesh mesh = GetComponent<MeshFilter>().mesh;
        mesh.Clear();
     
        // A single sample cannot form a quad, so the mesh stays cleared.
        if (sections.Count < 2)
            return;
     
        Vector3[] vertices = new Vector3[sections.Count * 2];
        Color[] colors = new Color[sections.Count * 2];
        Vector2[] uv = new Vector2[sections.Count * 2];
        TronTrailSection section = sections[0];
     
        float lifeTime;
        Vector3 up;
        Color c;

        Matrix4x4 w2l = transform.worldToLocalMatrix;

        for (int i = 0; i < sections.Count; i++) {
            section = sections[i];
            lifeTime = 0f;
            if (i != 0)
                lifeTime = Mathf.Clamp01((Time.time - section.time) / time);
            up = section.upDir;
            section.point += motionLocal;

            // Mesh vertices are local, so the world points offset by half the height along up are
            // converted with worldToLocalMatrix.
            vertices[i * 2 + 0] = w2l.MultiplyPoint(section.point - up * halfHeight);
            vertices[i * 2 + 1] = w2l.MultiplyPoint(section.point + up * halfHeight);

            uv[i * 2 + 0] = new Vector2(lifeTime, 0);
            uv[i * 2 + 1] = new Vector2(lifeTime, 1);

            c = Color.Lerp(startColor, endColor, lifeTime);
            colors[i * 2 + 0] = c;
            colors[i * 2 + 1] = c;
        }
     
        // One quad per neighbouring pair of samples: vertices 2i and 2i+1 belong to sample i, and
        // 2i+2 and 2i+3 to the next one.
        int[] triangles = new int[(sections.Count - 1) * 2 * 3];
        for (int i = 0; i < triangles.Length / 6; i++) {
            triangles[i*6+0] = i * 2 + 0;
            triangles[i*6+1] = i * 2 + 1;
            triangles[i*6+2] = i * 2 + 2;

            triangles[i*6+3] = i * 2 + 2;
            triangles[i*6+4] = i * 2 + 1;
            triangles[i*6+5] = i * 2 + 3;
        }
     
        // Vertices are set before triangles so the triangle indices refer to vertices that already
        // exist.
        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }
}
