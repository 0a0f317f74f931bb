/*
 * Draws the winning payline as a flat strip mesh, with one quad for each segment between
 * consecutive payline positions. CreatePayline builds the vertex array once per payline key and
 * caches it in a static dictionary that every instance shares. ShowInARowMatchPayline then either
 * assigns those vertices straight away or, when a payline is already on screen, hands the old and
 * new arrays to Update, which blends between them over the change animation time. Start must run
 * before any show call, since it creates the mesh and resolves the sprite whose UVs and material
 * are applied on the first show.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PaylineMesh : PaylineController {
  public ParticleSystem _ps;
  public MeshFilter _psMeshFilter;

  public MeshFilter _meshFilter;
  public MeshRenderer _meshRenderer;
  public Mesh _mesh;
  public int _spriteId = 0;
  public bool _setup;
  public Shader _shader;
  public Vector3 _scale;
  public GameObject _cubeHelper;
  /// <summary>
  /// Triangle indices depend only on the number of segments, and each CreateMesh call rebuilds this
  /// shared array from its own payline.
  /// </summary>
  public static int[] _tris;
  /// <summary>
  /// Vertex arrays keyed by PaylineSymbolPositions._string and shared across instances, so each
  /// payline layout is built once and then reused.
  /// </summary>
  private static Dictionary<string, Vector3[]> _verts = new Dictionary<string, Vector3[]>();

  public tk2dSpriteCollectionData _Collection {
    get {
      return this._collection;
    }
    set {
      this._collection = value;
      // Caches the runtime instance of the collection when it is assigned, which SetupRenderer and
      // InitShader read.
      this._collectionInst = this._collection.inst;
    }
  }
  public tk2dSpriteCollectionData _collection;
  protected tk2dSpriteCollectionData _collectionInst;

  private void InitInstance() {
    if (this._collectionInst == null && this._collection != null) {
      this._collectionInst = this._collection.inst;
    }
  }

  protected override void Awake() {
    base.Awake();
    if (this.enabled) {
      // Only an enabled component registers as the active controller; the cube helper is hidden
      // because CreateMesh uses only its transform and mesh to compute vertices.
      PaylineController.instance = this;
      this._cubeHelper.SetActive(false);
    }
  }

  private void Start() {
    this._mesh = new Mesh();
    this._mesh.name = "payline mesh name";
    // DontSave keeps the runtime mesh out of the scene, so OnDestroy releases it explicitly.
    this._mesh.hideFlags = HideFlags.DontSave;
    this._meshFilter.sharedMesh = this._mesh;
    SetupRenderer();
  }

  private void OnDestroy() {
    if (this._mesh != null) {
      // A mesh created in code is not freed with its GameObject, so it is destroyed here.
      Destroy(this._mesh);
      this._mesh = null;
    }
  }

  private Vector3[] _currentVerts;
  private Vector3[] _lastVerts;
  private Vector3[] _targetVerts;
  private float _totalTime;
  private float _runTime;
  protected override void CreatePayline(PaylineSymbolPositions payline) {
    // Skips the build when vertices for the same layout key are already cached, including by
    // another instance.
    if (!_verts.ContainsKey(payline._string)) {
      CreateMesh(payline);
    }
  }

  protected override void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstLoop, int index) {
    // When a payline is already visible, the vertex swap is animated: Update blends from a copy of
    // the current vertices to the cached target over _PAYLINE_CHANGE_ANIMATION_TIME, and the
    // previous color is saved first.
    if (_isPaylineShown) {
      _animatingVertChange = true;
      _totalTime = _PAYLINE_CHANGE_ANIMATION_TIME;
      _runTime = 0f;
      _targetVerts = _verts[payline._string];
      _lastVerts = _mesh.vertices;
      _lastColor = color;
    } else {
      // Vertices go in before triangles and color, because Unity rejects triangle indices beyond
      // the vertex count and the color setter sizes its array from the vertex count.
      _mesh.vertices = _verts[payline._string];
      _mesh.triangles = _tris;
      color = _targetColor;
      // Mesh.vertices returns a copy, which becomes the working buffer that Update writes the
      // blended positions into.
      _currentVerts = _mesh.vertices;
    }

    ShowPayline();
    // UVs and material are applied only once, on the first show, while the mesh still has no UVs.
    if (_mesh.uv == null || _mesh.uv.Length == 0) {
      UpdateUv(payline);
      InitShader();
    }
  }

  protected override void ShowScatterMatchPayline(PaylineSymbolPositions payline) {
  }

  /// <summary>
  /// Setup the renderer
  /// </summary>
  public void SetupRenderer() {
    this._setup = true;
    this.InitInstance();
    // Looks up the sprite named "payline", so _collection must be assigned before Start runs.
    this._spriteId = this._collectionInst.GetSpriteIdByName("payline");
    _scale = new Vector3(1f, 1f, 1f);
  }

  /// <summary>
  /// Sets the uv for the mesh, based on the sprite being used
  /// </summary>
  private void UpdateUv(PaylineSymbolPositions payline) {
    tk2dSpriteDefinition _sprite = _Collection.inst.spriteDefinitions[_spriteId];
    // Sized from the current vertex count, so the array matches the payline shown at that moment.
    Vector2[] uvs = new Vector2[_mesh.vertices.Length];
    // Each segment quad gets the sprite's four UV corners: vertex 4i takes uvs[0], 4i+1 takes
    // uvs[2], 4i+2 takes uvs[1] and 4i+3 takes uvs[3].
    for (int i = 0; i < payline._positions.Length - 1; ++i) {
      uvs[i * 4] = _sprite.uvs[0];
      uvs[i * 4 + 1] = _sprite.uvs[2];
      uvs[i * 4 + 2] = _sprite.uvs[1];
      uvs[i * 4 + 3] = _sprite.uvs[3];
    }
    _mesh.uv = uvs;
  }

  /// <summary>
  /// Checking sharedMaterial first avoids reassigning, since assigning Renderer.material creates a
  /// per-renderer copy of the material.
  /// </summary>
  private void InitShader() {
    //make sure the renderer uses the correct material
    if (this.GetComponent<Renderer>().sharedMaterial !=
        _collectionInst.spriteDefinitions[_spriteId].materialInst) {
      this.GetComponent<Renderer>().material =
        _collectionInst.spriteDefinitions[_spriteId].materialInst;
    }
  }

  private void Update() {
    if (_animatingVertChange) {
      _runTime += Time.deltaTime;
      // Vector3.Lerp clamps t at 1, so the last frame lands exactly on the target even when
      // _runTime overshoots; with a total of 0.4 s, every vertex is halfway after 0.2 s.
      for (int i = 0; i < _currentVerts.Length; ++i) {
        _currentVerts[i] = Vector3.Lerp(_lastVerts[i], _targetVerts[i], _runTime / _totalTime);
      }
      _mesh.vertices = _currentVerts;
      if (_runTime >= _totalTime) {
        _animatingVertChange = false;
      }
    }
  }

  public Color color {
    get {
      // Reads the first vertex color, which stands for the whole mesh because the setter writes
      // the same value to every vertex.
      return _mesh.colors[0];
    }
    set {
      Color[] col = new Color[_mesh.vertices.Length];
      for (int i = 0; i < col.Length; ++i) {
        col[i] = value;
      }
      _mesh.colors = col;
    }
  }

  protected override void HidePayline() {
    base.HidePayline();
    _meshRenderer.enabled = false;
  }

  protected override void ShowPayline() {
    _meshRenderer.enabled = true;
  }

  public void CreateMesh(PaylineSymbolPositions payline) {
    MeshFilter helperFilter = _cubeHelper.GetComponent<MeshFilter>();
    // One quad per segment: 7 positions give 6 segments, 24 vertices and 36 triangle indices.
    Vector3[] verts = new Vector3[(payline._positions.Length - 1) * 4];
    _tris = new int[verts.Length / 4 * 6];

    for (int i = 0; i < payline._positions.Length - 1; ++i) {
      Vector3 currentPosition = payline._positions[i];
      Vector3 nextPosition = payline._positions[i + 1];
      float distance = Vector3.Distance(currentPosition, nextPosition);

      _cubeHelper.transform.position = currentPosition;
      _cubeHelper.transform.LookAt(nextPosition, Vector3.up);
      // Middle segments are stretched 2 units beyond the distance between their points; the first
      // segment is instead shifted 2 units forward and the last one 2 units back, with no stretch.
      float lengthAdjust = 2;
      float forwardAdjust = 0;
      if (i == 0 || i == (payline._positions.Length - 2)) {
        lengthAdjust = 0;
        if (i == 0) {
          forwardAdjust = 2;
        } else {
          forwardAdjust = -2;
        }
      }

      _cubeHelper.transform.localScale = new Vector3(_PAYLINE_WIDTH,
        _PAYLINE_WIDTH, distance + lengthAdjust);
      // LookAt pointed the helper's forward axis at nextPosition, so this moves it along the
      // segment by half the distance plus forwardAdjust.
      _cubeHelper.transform.Translate(0, 0, distance / 2 + forwardAdjust + 0f,
        Space.Self);

      //Back Bottom Left
      verts[i * 4] = _cubeHelper.transform.TransformPoint(
        helperFilter.sharedMesh.vertices[23]);
      //Back Top Left
      verts[i * 4 + 1] = _cubeHelper.transform.TransformPoint(
        helperFilter.sharedMesh.vertices[20]);
      //Back Top Right
      verts[i * 4 + 2] = _cubeHelper.transform.TransformPoint(
        helperFilter.sharedMesh.vertices[21]);
      //Back Bottom Right
      verts[i * 4 + 3] = _cubeHelper.transform.TransformPoint(
        helperFilter.sharedMesh.vertices[22]);

      // Two triangles per quad, (4i, 4i+3, 4i+1) and (4i+2, 4i+3, 4i), sharing the edge between
      // vertices 4i and 4i+3.
      _tris[i * 6] = i * 4;
      _tris[i * 6 + 1] = i * 4 + 3;
      _tris[i * 6 + 2] = i * 4 + 1;
      _tris[i * 6 + 3] = i * 4 + 2;
      _tris[i * 6 + 4] = i * 4 + 3;
      _tris[i * 6 + 5] = i * 4;
    }

    // Stores the result under the layout key, replacing any earlier entry.
    _verts[payline._string] = verts;
  }
}
