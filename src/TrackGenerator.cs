using UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class TrackGenerator : MonoBehaviour
{
    public bool GenerateOnStart;
    public Material AssignedMaterial;

    public bool ShowMovementPoints;
    public int SelectedCutscene;
    public float SelectedCutangle;
    public float CutangleOverride;
    public bool OverrideCutangle;

    float _distance;
    int _tesselationCount;
    int _tesselationCurrent;
    float _lineSegLength;
    float _segmentSize;

    #region speedSettings
    //Allows the user to tweak speed settings.
    #region fields
    public string TrackName = "FunkyTrack";
    public float Radius = 1.0f;
    public float MovementHeight = 2;
    public int SliceTesselation = 10;
    public int AngleTesselation = 10;
    public int FlightTesselation = 60;
    public int SegmentCount = 5;
    public float SegmentScale = 1.0f;
    public float SegmentLength = 100f;
    public float MaxSegmentAngle = 45;
    #endregion fields

    #endregion speedSettings

    #region movementData
    //Store in the track information about where the player should be
    //its acceleration, speed and various angles

    #region fields
    public Vector3 StartPos = Vector3.zero;
    public Vector3 StartRot = Vector3.zero;
    public List<CurveData> MovementData = new List<CurveData>();
    #endregion fields

    #endregion movementData

    #region cutscenes

    #region fields
    public bool EnableCutscenes = true;
    public List<GameObject> CutsceneTracks = new List<GameObject>();
    public bool Flipzy = true;
    public float CutsceneMaxAngle = 180.0f;
    public float CubicFlightSpeed = 5.0f;
    public float CubicPointOffset = 30;
    #endregion fields

    #endregion cutscenes

    void Start()
    {
        if (GenerateOnStart)
            GenerateSmooth(Camera.main.transform, null, true, Vector3.zero);
    }

    void Update()
    {

    }

    public float GetTrackLength()
    {
        return _distance;
    }

    static int sliceCount = 1;

    void AddSlice(float d, Vector3 p, Vector3 vt, Vector3 vn, List<Vector3> v, List<Vector3> n, List<Vector2> u, CurveType type, float len, float speed = 1.0f, float w = 1.0f)
    {
        for (int i = 0; i < _tesselationCount; i++)
        {
            Vector3 q = Quaternion.AngleAxis(i * _segmentSize, vt) * vn;
            q.Normalize();
            v.Add(p + q * Radius);
            n.Add(q);
            u.Add(new Vector2(i / (float)(_tesselationCount), d));
        }
        var prev = _tesselationCurrent - (_tesselationCount + 1);
        v.Add(v[prev]);
        n.Add(n[prev]);
        u.Add(new Vector2(1.0f, u[prev].y));
        _tesselationCurrent += _tesselationCount + 1;

        MovementData.Add(new CurveData(p + vn * MovementHeight, vn, vt, type, len, speed, w));

        if (ShowMovementPoints)
        {
            string markerName;
            GameObject f;
            Material material;
            float _lineSegLength;

            markerName = "MP_" + _tesselationCurrent;
            f = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            f.name = markerName;
            f.transform.position = p;
            f.transform.localScale = Vector3.one * 0.1f;
            material = f.GetComponent<MeshRenderer>().sharedMaterial;

            //Draw tangents as lines
            _lineSegLength = 0.25f;
            markerName = "TV_" + _tesselationCurrent;
            f = GameObject.CreatePrimitive(PrimitiveType.Cube);
            f.name = markerName;
            f.transform.rotation = Quaternion.LookRotation(vn, vt);
            f.transform.position = p + vt * _lineSegLength;
            f.transform.localScale = new Vector3(0.1f, _lineSegLength, 0.1f);
            f.GetComponent<MeshRenderer>().material = material;
            f.GetComponent<MeshRenderer>().material.color = Color.red;

            //Draw normals as lines
            _lineSegLength = 0.25f;
            markerName = "NV_" + _tesselationCurrent;
            f = GameObject.CreatePrimitive(PrimitiveType.Cube);
            f.name = markerName;
            f.transform.rotation = Quaternion.LookRotation(vt, vn);
            f.transform.position = p + vn * _lineSegLength;
            f.transform.localScale = new Vector3(0.1f, _lineSegLength, 0.1f);
            f.GetComponent<MeshRenderer>().material = material;
            f.GetComponent<MeshRenderer>().material.color = Color.blue;
        }
    }

    void AddTriangles(List<int> triangles)
    {
        int ind0, ind1, ind2;
        int ppred = _tesselationCount;
        int pred = 0;
        if (triangles.Count > 0)
        {
            int tsz = triangles.Count;
            pred = Mathf.Max(Mathf.Max(triangles[tsz - 1], triangles[tsz - 2]), triangles[tsz - 3]) - _tesselationCount;
            ppred = pred + _tesselationCount;
        }
        for (var i = 0; i < _tesselationCount - 1; i++)
        {
            ind0 = pred + i;
            ind1 = ppred + i;
            ind2 = pred + i + 1;
            int[] ninds = { ind0, ind2, ind1 + 1, ind1 + 1, ind2, ind1 + 2 };
            triangles.AddRange(ninds);
        }
        //wrap up the triangles
        triangles.Add(triangles[triangles.Count - 5]);
        triangles.Add(triangles[triangles.Count - 1] + 1);
        triangles.Add(triangles[triangles.Count - 1] + _tesselationCount);
        triangles.Add(triangles[triangles.Count - 1]);
        triangles.Add(triangles[triangles.Count - 3]);
        triangles.Add(triangles[triangles.Count - 3] + 1);
    }

    public Mesh GenerateCubic(Vector3 from, Vector3 to, float z = 0)
    {
        if (z == 0)
            z = CubicPointOffset;
        Vector3 P0 = from;
        Vector3 P1 = from + new Vector3(0, 0, z);
        Vector3 P2 = to + new Vector3(0, 0, -z);
        Vector3 P3 = to;
        string trackName = TrackName;
        List<Vector3> v = new List<Vector3>();
        List<Vector3> n = new List<Vector3>();
        List<Vector4> t = new List<Vector4>();
        Vector3 pt = new Vector3(0, 0, 1);
        Vector3 pn = new Vector3(0, 1, 0);
        Vector3 pb = new Vector3(1, 0, 0);
        Vector3 pp = StartPos;
        float tscale = 1.0f / SegmentCount;
        float dt = 1.0f / FlightTesselation;
        for (int i = 0; i <= FlightTesselation; i++)
        {
            float t2 = i * dt;
            Vector3 B1 = Vector3.Lerp(P0, P1, t2);
            Vector3 B2 = Vector3.Lerp(P1, P2, t2);
            Vector3 p = Vector3.Lerp(B1, B2, t2);
            Vector3 C1 = Vector3.Lerp(P1, P2, t2);
            Vector3 C2 = Vector3.Lerp(P2, P3, t2);
            Vector3 D = Vector3.Lerp(C1, C2, t2);
            Vector3 P = Vector3.Lerp(p, D, t2);

            Vector3 tan = (P - pp).normalized;

            pb = Vector3.Cross(pt, pn).normalized;
            Vector3 nor = Vector3.Cross(pb, pt);
            v.Add(P);
            n.Add(nor);
            t.Add(new Vector4(tan.x, tan.y, tan.z, 1.0f));
            pp = P;
            pt = tan;
            pn = nor;
        }

        Mesh resultMesh = new Mesh()
        {
            name = "CubicPoints",
            vertices = v.ToArray(),
            normals = n.ToArray(),
            tangents = t.ToArray()
        };

        return resultMesh;
    }

    public GameObject GenerateSmooth(Transform xform, GameObject preSegment, bool flightSegment, Vector3 cubicDestPoint)
    {
        bool cutscenesValid = EnableCutscenes;
        foreach (var cutscene in CutsceneTracks)
        {
            if (cutscene == null)
            {
                cutscenesValid = false;
                break;
            }
        }
        
        Mesh cubicMesh = null;
        if (flightSegment && FlightTesselation > 0 && cubicDestPoint.sqrMagnitude > 0.0f)
        {
            cubicMesh = GenerateCubic(StartPos, cubicDestPoint);
        }
        MovementData.Clear();
        _distance = 0;
        _tesselationCount = SliceTesselation;
        _tesselationCurrent = _tesselationCount + 1;
        _segmentSize = 360.0f / _tesselationCount;
        string trackName = TrackName;
        List<Vector3> v = new List<Vector3>();
        List<Vector3> n = new List<Vector3>();
        List<Vector2> u = new List<Vector2>();
        List<int> t = new List<int>();
        int curSegCount = 0;
        Vector3 pt = xform.forward;
        Vector3 pn = xform.up;
        Vector3 pb = xform.right;
        Vector3 pp = StartPos;
        float tscale = 1.0f / SegmentCount;
        float d = 0;

        if (preSegment == null)
        {
            AddSlice(0, pp, pt, pn, v, n, u, CurveType.Straight, 0, 1, 1);
            var pp2 = pp + pt * SegmentLength;
            _distance += SegmentLength;
            AddSlice(d += tscale, pp2, pt, pn, v, n, u, CurveType.Straight, 0, 1, 1);
            AddTriangles(t);
            pp = pp2;
        }
        else
        {
            //QUEUE SEGMENT
            AddSlice(0, pp, pt, pn, v, n, u, CurveType.Flight, 0, 1, 1);

            //Prefab is made up of a single mesh
            var childTransform = preSegment.transform.GetChild(0);
            MeshFilter meshFilter = childTransform.GetComponent<MeshFilter>();

            List<MeshCurve> meshes = new List<MeshCurve>();
            meshes.Add(new MeshCurve(CurveType.Flight, cubicMesh, null, CubicFlightSpeed));
            meshes.Add(new MeshCurve(CurveType.Flight2, meshFilter.sharedMesh, childTransform.transform, 1f));

            for (int i = 0; i < meshes.Count; i++)
            {
                var meshCurve = meshes[i];
                if (meshCurve.Mesh == null)
                    continue;
                var refPoint = pp;
                var rotation = Quaternion.FromToRotation(Vector3.forward, pt);
                int lastVertex = meshCurve.Mesh.vertexCount - 1;
                float step = 1f / meshCurve.Mesh.vertexCount;
                for (var v0 = 1; v0 < meshCurve.Mesh.vertexCount; v0++)
                {
                    var vertex = meshCurve.Mesh.vertices[v0];
                    if (meshCurve.Xform)
                        vertex = meshCurve.Xform.TransformPoint(meshCurve.Mesh.vertices[v0]);
                    var nPos = refPoint + rotation * new Vector3(vertex.x, vertex.y, Flipzy ? -vertex.z : vertex.z);
                    CurveType type = meshCurve.Type;
                    //Add curve type onto the last point in the curve, to the track
                    float speed = step * (v0 + 1);
                    if (v0 >= lastVertex)
                    {
                        if (i + 1 < meshes.Count)
                        {
                            type = meshes[i + 1].Type;
                            speed = 0;
                        }
                        else
                        {
                            type = CurveType.Straight;
                            speed = 0;
                        }
                    }
                    _distance += (pp - nPos).magnitude;
                    AddSlice(d += tscale, nPos, pt, pn, v, n, u, type, _distance, meshCurve.Speed, speed);
                    AddTriangles(t);
                    pp = nPos;
                }
            }
        }

        //cpoint definition

        List<int> cpoints = new List<int>();

        int rndVal = UnityEngine.Random.Range(0, 2);
        bool isOdd = !((SegmentCount%2) == 0);

        cpoints.Add(isOdd ? (SegmentCount / 2 + rndVal) : SegmentCount / 2);

        bool generateStraight = false;
        var segCountExpected = SegmentCount * 2 - 1;
        for (var i = 0; i < segCountExpected; i++)
        {
            //SELECT CUTSCENE TRACK TO PREPEND
            if (CutsceneTracks.Count > 0 && cpoints.Count > 0 && cpoints[0] == curSegCount)
            {
                cpoints.RemoveAt(0);
                SelectedCutscene = UnityEngine.Random.Range(0, CutsceneTracks.Count);

                if (!OverrideCutangle)
                    SelectedCutangle = UnityEngine.Random.Range(0, CutsceneMaxAngle);
                else
                    SelectedCutangle = CutangleOverride;
                var rot = Quaternion.Euler(0, 0, SelectedCutangle);

                if (CutsceneTracks[SelectedCutscene] != null)
                {
                    var childTransform = CutsceneTracks[SelectedCutscene].transform.GetChild(0);
                    MeshFilter meshFilter = childTransform.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        var refPoint = pp;
                        var rotation = Quaternion.FromToRotation(Vector3.forward, pt) * rot;
                        int lastVertex = meshFilter.sharedMesh.vertexCount - 1;
                        float step = 1f / meshFilter.sharedMesh.vertexCount;
                        for (var v0 = 1; v0 < meshFilter.sharedMesh.vertexCount; v0++)
                        {
                            var vertex = childTransform.transform.TransformPoint(meshFilter.sharedMesh.vertices[v0]);
                            var nPos = refPoint + rotation * new Vector3(vertex.x, vertex.y, Flipzy ? -vertex.z : vertex.z);
                            CurveType type = v0 >= lastVertex ? CurveType.Straight : CurveType.Cutscene;
                            _distance += (pp - nPos).magnitude;
                            AddSlice(d += tscale, nPos, pt, pn, v, n, u, type, _distance, 1.0f, step * (v0 + 1));
                            AddTriangles(t);
                            pp = nPos;
                        }
                        generateStraight = false;
                    }
                    continue;
                }
            }

            if (generateStraight == false)
            {
                curSegCount++;
                bool nextIsCut = CutsceneTracks.Count > 0 && cpoints.Count > 0 && cpoints[0] == curSegCount;
                var pp2 = pp + pt * SegmentLength;
                CurveType type = nextIsCut ? CurveType.Cutscene : CurveType.Straight;
                float speed = nextIsCut ? 0.0f : 1.0f;
                _distance += SegmentLength;
                AddSlice(d += tscale, pp2, pt, pn, v, n, u, type, _distance, 1, speed);
                AddTriangles(t);
                pp = pp2;
            }
            else
            {
                var rotation2 = Quaternion.AngleAxis(0.0f, pt);
                float segSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
                float angSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
                Vector3 rotAxis2 = (UnityEngine.Random.Range(0.0f, 1.0f) >= 0.5f) ? pb : pn;
                float curveAngle = UnityEngine.Random.Range(5.0f, MaxSegmentAngle);
                var rotationOffset = Quaternion.AngleAxis(curveAngle * segSign, rotAxis2 * angSign);

                //CURVED TRACK 
                Vector3 tr = Vector3.zero;
                Vector3 ts = Vector3.zero;
                Vector3 tb = Vector3.zero;
                Vector3 p2 = Vector3.zero;
                float adt = 1.0f / AngleTesselation;
                for (int angSegIt = 1; angSegIt <= AngleTesselation; angSegIt++)
                {
                    CurveType type = (angSegIt < AngleTesselation) ? CurveType.Turn : CurveType.Straight;
                    var q0 = Quaternion.Slerp(rotation2, rotationOffset, adt * angSegIt);
                    tr = q0 * pt;
                    ts = q0 * pn;
                    tb = q0 * pb;
                    p2 = tr + pp;
                    _distance += tr.magnitude;
                    AddSlice(d += tscale, p2, tr, ts, v, n, u, type, _distance, 1.0f, 1.0f);
                    AddTriangles(t);
                    pp += tr;
                }
                pt = tr;
                pn = ts;
                pb = tb;
                pp = p2;
            }
            generateStraight = !generateStraight;
        }

        if (cubicMesh != null)
            Destroy(cubicMesh);
        Mesh trackMesh = new Mesh();
        trackMesh.name = trackName;
        trackMesh.vertices = v.ToArray();
        trackMesh.normals = n.ToArray();
        trackMesh.uv = u.ToArray();
        trackMesh.triangles = t.ToArray();

        GameObject smoothTrackNode = GameObject.Find(trackName);
        if (smoothTrackNode == null)
        {
            smoothTrackNode = new GameObject(trackName);
            smoothTrackNode.AddComponent<MeshFilter>();
            smoothTrackNode.AddComponent<MeshRenderer>();
        }

        MeshFilter smoothTrackNodeMeshFilter = smoothTrackNode.GetComponent<MeshFilter>();
        MeshRenderer smoothTrackNodeMeshRenderer = smoothTrackNode.GetComponent<MeshRenderer>();
        if (smoothTrackNodeMeshFilter.sharedMesh != null)
            Destroy(smoothTrackNodeMeshFilter.sharedMesh);
        smoothTrackNodeMeshFilter.sharedMesh = trackMesh;
        smoothTrackNodeMeshRenderer.material = AssignedMaterial;

        return smoothTrackNode;
    }

    public Segment GetSegment(int i)
    {
        int curId = i % MovementData.Count;
        int nextId = (i + 1) % MovementData.Count;

        var cur = MovementData[curId];
        var next = MovementData[nextId];

        var dir = next.Pos - cur.Pos;
        var len = dir.magnitude;
        bool turning = Vector3.Dot(next.Tan, cur.Tan) < 0.999f;

        return new Segment(len, dir.normalized, turning);
    }
}
