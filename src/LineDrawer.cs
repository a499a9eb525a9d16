using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// NGUI already has a line-drawing utility in UIGeometry, but I want a Camera on a highly parameterized
/// layer.  So, rather than constrain myself to use a function-call to add lines that is only exposed
/// via a static method on HUDLayerBehaviour, I'm slapping this on something with a Camera attached.
/// </summary>
public class LineDrawer : MonoBehaviour {

    public enum LineSpace {
        World,
        Screen,
        Viewport
    };

    public Camera TargetCamera;

	private static Notify notify = null;
    
	private void Awake() 
	{ 
        if( notify == null) 
		{ 
			notify = new Notify(GetType().Name); 
		} 
	} 

    /// <summary>
    /// The thickness is applied on each side of the line, so 5 pixels renders about 10 pixels wide.
    /// </summary>
    private struct LineSegment {
        public LineSpace space;
        public Vector3 start;
        public Vector3 end;
        public Color color;
        public float thicknessInPixels;
    };

    private Mesh LineMesh;
    private MeshRenderer MeshRdr;

    /// <summary>
    /// Lines accumulate until LateUpdate builds the mesh. They are cleared there unless
    /// ManualClearLines is set.
    /// </summary>
    private List<LineSegment> LineSegments = new List<LineSegment>();

    public bool ManualClearLines = false;

	// Use this for initialization
    void Start() {

        LineMesh = new Mesh();
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null) {
            meshFilter.mesh = LineMesh;
        } else {
			notify.Error("LineDrawer has no MeshFilter component (which is required)!");
        }
        
        MeshRdr = GetComponent<MeshRenderer>();
        if (MeshRdr == null) {
			notify.Error("LineDrawer has no MeshRenderer component (which is required)!");
        }
	}
	
    // Normally Update will draw all of the lines and then clear them.  Developer can manually clear
    // lines and the script will not automatically clear them if ManualClearLines is true.

    // Update is called once per frame		
    void LateUpdate() {

        // With no lines the renderer is hidden, and the previous mesh is left as it was.
        if (LineSegments.Count == 0) {
            MeshRdr.enabled = false;
            return;
        }

        MeshRdr.enabled = true;

        LineMesh.Clear();

        // The camera is chosen in order: TargetCamera, then this object's camera, then
        // Camera.main.
        var sourceCamera = TargetCamera;

        if (sourceCamera == null) {
            sourceCamera = camera;
        }

        if (sourceCamera == null) {
            sourceCamera = Camera.main;
        }

        // Each segment is one quad: 4 vertices and 6 triangle indices.
        Vector3[] verts = new Vector3[LineSegments.Count * 4];
        Vector2[] uvs = new Vector2[LineSegments.Count * 4];
        Color[] colors = new Color[LineSegments.Count * 4];
        int[] tris = new int[LineSegments.Count * 6];

        int index = 0;
        
        Vector3 viewForward = sourceCamera.transform.forward;

        foreach (var line in LineSegments) {

            Vector3 lineStart = line.start;
            Vector3 lineEnd = line.end;

            switch (line.space) {
                case LineSpace.Screen:
                    // Screen points are placed 1% beyond the near plane distance so the quad sits
                    // just inside the camera's clip range.
                    lineStart = sourceCamera.ScreenToWorldPoint(new Vector3(lineStart.x, lineStart.y, sourceCamera.near * 1.01f));
                    lineEnd = sourceCamera.ScreenToWorldPoint(new Vector3(lineEnd.x, lineEnd.y, sourceCamera.near * 1.01f));
                    break;
                case LineSpace.Viewport:
                    // The viewport z is used as the distance from the camera.
                    lineStart = sourceCamera.ViewportToWorldPoint(lineStart);
                    lineEnd = sourceCamera.ViewportToWorldPoint(lineEnd);
                    break;
                case LineSpace.World:
                    break;
            }

            // So the problem with 3D lines is that they are either too thick in screenspace at a distance
            // or they are too thin at close-range distance (in a distortion-free fashion).  So what I do
            // here is calculate the thickness of the line on screen in 3D coordinates based on its 
            // screen-space thickness at its start and end points.

            // The view-space offset between the line segments start and end.
            Vector3 offset = (lineEnd - lineStart).normalized;
            // This direction is sideways on screen. A zero-length segment, or one pointing along
            // viewForward, gives a zero vector, so the camera's up vector is used instead.
            Vector3 viewOffset = Vector3.Cross(offset, viewForward).normalized;
            if (viewOffset == Vector3.zero) {
                viewOffset = sourceCamera.transform.up;
            }
            // This is the pixels spanned by one world unit sideways at the start point. Example:
            // 50 pixels per unit with thickness 5 gives 0.1 units each side.
            float startScreenWidth = Vector3.Distance(sourceCamera.WorldToScreenPoint(lineStart), sourceCamera.WorldToScreenPoint(lineStart + viewOffset));
            float startApparentThickness = line.thicknessInPixels / startScreenWidth;

            float endScreenWidth = Vector3.Distance(sourceCamera.WorldToScreenPoint(lineEnd), sourceCamera.WorldToScreenPoint(lineEnd + viewOffset));
            float endApparentThickness = line.thicknessInPixels / endScreenWidth;

            // Mesh vertices must be in this object's local space.
            verts[index * 4] = transform.InverseTransformPoint(lineStart + viewOffset * startApparentThickness);
            verts[index * 4 + 1] = transform.InverseTransformPoint(lineStart - viewOffset * startApparentThickness);
            verts[index * 4 + 2] = transform.InverseTransformPoint(lineEnd + viewOffset * endApparentThickness);
            verts[index * 4 + 3] = transform.InverseTransformPoint(lineEnd - viewOffset * endApparentThickness);
            
            uvs[index * 4] = new Vector2(0, 0);
            uvs[index * 4 + 1] = new Vector2(1, 0);
            uvs[index * 4 + 2] = new Vector2(0, 1);
            uvs[index * 4 + 3] = new Vector2(1, 1);

            colors[index * 4] = line.color;
            colors[index * 4 + 1] = line.color;
            colors[index * 4 + 2] = line.color;
            colors[index * 4 + 3] = line.color;
            
            // Two triangles, 0-1-2 and 2-1-3, share the 1-2 diagonal. Their winding sets which
            // side faces the camera.
            tris[index * 6] = index * 4;
            tris[index * 6 + 1] = index * 4 + 1;
            tris[index * 6 + 2] = index * 4 + 2;

            tris[index * 6 + 3] = index * 4 + 2;
            tris[index * 6 + 4] = index * 4 + 1;
            tris[index * 6 + 5] = index * 4 + 3;

            ++index;
        }


        LineMesh.vertices = verts;
        LineMesh.uv = uvs;
        LineMesh.colors = colors;
        LineMesh.triangles = tris;

        LineMesh.RecalculateNormals();
        // Without fresh bounds the renderer may be culled using the old extents.
        LineMesh.RecalculateBounds();

        if (!ManualClearLines) {
            LineSegments.Clear();
        }
	}

    public void addLine(LineSpace space, Vector3 start, Vector3 end, Color col, float thicknessInPixels=5.0f) {

        LineSegment temp;

        temp = new LineSegment();
        temp.space = space;
        temp.start = start;
        temp.end = end;
        temp.color = col;
        temp.thicknessInPixels = thicknessInPixels;
        LineSegments.Add(temp);
    }

    public void clear() {
        LineSegments.Clear();
    }
}
