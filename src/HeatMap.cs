using UnityEngine;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Main class which implements the heat map algorithm.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class HeatMap : MonoBehaviour
{

  /// <summary>
  /// Possible type of heat maps.
  /// </summary>
  public enum HeatMapType {
    /// <summary>
    /// Only renders the points as recorded in file.
    /// </summary>
    Points,

    /// <summary>
    /// Renders an heat map, which shows the density of points in defined areas of the scene being rendered.
    /// </summary>
    HeatMap
  };

  /// <summary>
  /// Struct representing a cell of the rendered scene. Which contains the number of points inside the cell.
  /// </summary>
  public struct Cell
  {
    /// <summary>
    /// The bounds for this cell, in world scene coordinates.
    /// </summary>
    public Rect rect;

    /// <summary>
    /// Number of points which lie inside the bounds of this cell.
    /// </summary>
    public int numPoints;

    public Cell(Rect bounds)
    {
      this.rect = bounds;
      this.numPoints = 0;
    }
  };

  /// <summary>
  /// Material to be applied to the rendered object. Usually should not have a texture, and have Lighting turned Off.
  /// </summary>
  public Material material;

  /// <summary>
  /// CSV file which contains the list of points.
  /// </summary>
  public TextAsset file;

  /// <summary>
  /// Select which heat map type to render.
  /// </summary>
  public HeatMapType type;

  /// <summary>
  /// Zero-based index which specifies which column in the CSV file has the first component of the (x,y,z) triple.
  /// </summary>
  public int positionFirstColumn = 1;

  // ---- POINTS Mode ----
  /// <summary>
  /// Radius of each point (in case type=Points)
  /// </summary>
  public float pointRadius = 1.0f;

  /// <summary>
  /// Color for each point (in case type=Points)
  /// </summary>
  public Color pointsColor = Color.white;

  // ---- HEATMAP Mode ----
  /// <summary>
  /// Rectangle (in scene space) in which the heat map should be generated.
  /// </summary>
  public Rect sceneBounds = new Rect (-200, -200, 400, 400);

  /// <summary>
  /// The height (in the Y axis) in which to place the generated heat map.
  /// </summary>
  public float heatmapHeight;

  /// <summary>
  /// Number of divisions in the X axis.
  /// </summary>
  public int numDivisionsX = 100;

  /// <summary>
  /// Number of divisions in the Z axis.
  /// </summary>
  public int numDivisionsZ = 100;

  /// <summary>
  /// Color of the Heat Map hot (maximum density) points.
  /// </summary>
  public Color warmColor = Color.red;

  /// <summary>
  /// Color of the Heat map cold (no density) points.
  /// </summary>
  public Color coldColor = Color.green;

  /// <summary>
  /// Whether empty cells should be hidden.
  /// </summary>
  public bool hideEmptyCells = true;

  /// <summary>
  /// The number of points in a cell at which it is rendered with an alpha of
  /// 1.0f. The range from no points to fullAlphaPoint is linear in Alpha.
  /// </summary>
  public float fullAlphaPoint = 0.25f;

  // ---- generation data (do not touch) ----
  private Vector3[] points = null;
  private Cell[] cells = null;
  private int numCellsWithPoints;
  private int maxPointsInCell = 1;
  private float numPointsForWarmColor = 1.0f;

  /// <summary>
  /// This must run before GenerateHeatMapGeometry, which reads the points it stores.
  /// </summary>
  public virtual void AnalyzeHeatMapFile()
  {
    points = AnalyzeFile();
  }

  public virtual void GenerateHeatMapGeometry()
  {
    MeshFilter meshf = GetComponent<MeshFilter>();
    Mesh mesh = meshf.mesh;
    if (mesh == null) {
      return;
    }

    if (material != null) {
      renderer.material = material;
    }
    // The mesh is cleared before the null check, so a failed or missing analysis leaves an empty
    // mesh rather than stale geometry.
    mesh.Clear();

    if (points == null) {
      return;
    }

    switch (type) {
      case HeatMapType.Points: GenerateMeshGeometryPoints(mesh); break;
      case HeatMapType.HeatMap: GenerateMeshHeatMap(mesh); break;
      default: Debug.LogError("Invalid or not yet supported heat map type: " + type); break;
    }
  }

  protected virtual Vector3[] AnalyzeFile()
  {
    // Returns null for a missing or empty file, and GenerateHeatMapGeometry then leaves the mesh
    // cleared.
    if (file == null || file.text == null || file.text.Length == 0) {
      return null;
    }

    List<Vector3> vectors = new List<Vector3>();
    try {
      MemoryStream ms = new MemoryStream(file.bytes);
      StreamReader sr = new StreamReader(ms);

      // ignore first header
      sr.ReadLine();

      while (!sr.EndOfStream) {
        string line = sr.ReadLine();
        string[] stokens = line.Split(',');
        bool success = true;
        float x, y, z;

        // A line missing any of the three columns is skipped.
        if (stokens.Length < positionFirstColumn + 3) {
          continue;
        }
        success = Single.TryParse(stokens[positionFirstColumn], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x) && success;
        success = Single.TryParse(stokens[positionFirstColumn + 1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y) && success;
        success = Single.TryParse(stokens[positionFirstColumn + 2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z) && success;

        // Rows whose three columns do not all parse as floats are skipped silently.
        if (success) {
          vectors.Add(new Vector3(x, y, z));
        }
      }
    } catch (Exception) {
      return null;
    }

    return vectors.ToArray();
  }

  /// <summary>
  /// Each point becomes a flat diamond in the XZ plane at the point's own height, with 4 vertices
  /// and 2 triangles.
  /// </summary>
  protected virtual void GenerateMeshGeometryPoints(Mesh mesh)
  {
    Vector3[] verts = new Vector3[points.Length * 4];
    Color[] colors = new Color[points.Length * 4];
    int[] indices = new int[points.Length * 6];

    for (int i = 0; i < points.Length; i++) {
      int baseVertexIndex = 4 * i;
      int baseIndex = 6 * i;
      verts[baseVertexIndex + 0] = points[i] + new Vector3(0, 0, pointRadius);
      verts[baseVertexIndex + 1] = points[i] + new Vector3(pointRadius, 0, 0);
      verts[baseVertexIndex + 2] = points[i] + new Vector3(0, 0, -pointRadius);
      verts[baseVertexIndex + 3] = points[i] + new Vector3(-pointRadius, 0, 0);

      colors[baseVertexIndex + 0] = pointsColor;
      colors[baseVertexIndex + 1] = pointsColor;
      colors[baseVertexIndex + 2] = pointsColor;
      colors[baseVertexIndex + 3] = pointsColor;

      indices[baseIndex + 0] = baseVertexIndex + 0;
      indices[baseIndex + 1] = baseVertexIndex + 1;
      indices[baseIndex + 2] = baseVertexIndex + 2;
      indices[baseIndex + 3] = baseVertexIndex + 0;
      indices[baseIndex + 4] = baseVertexIndex + 2;
      indices[baseIndex + 5] = baseVertexIndex + 3;

    }
    mesh.vertices = verts;
    mesh.colors = colors;
    mesh.triangles = indices;
  }

  protected virtual void GenerateMeshHeatMap(Mesh mesh)
  {
    FillCells();
    List<Vector3> verts = new List<Vector3>(4 * numCellsWithPoints);
    List<Color> colors = new List<Color>(4 * numCellsWithPoints);
    List<int> indices = new List<int>(6 * numCellsWithPoints);

    for (int i = 0; i < cells.Length; i++) {
      // With hideEmptyCells off, every cell gets a quad; empty cells have t = 0 and are drawn in
      // the cold colour.
      if (!hideEmptyCells || cells[i].numPoints > 0) {
        GenerateGeometryForCell(cells[i], verts, colors, indices);
      }
    }

    mesh.vertices = verts.ToArray();
    mesh.colors = colors.ToArray();
    mesh.triangles = indices.ToArray();
  }

  protected virtual void FillCells()
  {
    // The array is reused when the grid size has not changed, and reallocated when the division
    // counts change.
    if (cells == null || cells.Length != numDivisionsX * numDivisionsZ) {
      cells = new Cell[numDivisionsX * numDivisionsZ];
    }
    float minPointX = sceneBounds.x;
    float minPointZ = sceneBounds.y;
    float cellWidth = sceneBounds.width / numDivisionsX;
    float cellHeight = sceneBounds.height / numDivisionsZ;

    // initialize cell bounds
    for (int j = 0; j < numDivisionsZ; j++) {
      for (int i = 0; i < numDivisionsX; i++) {
        int index = j * numDivisionsX + i;

        float minPointXCell = minPointX + i * cellWidth;
        float minPointZCell = minPointZ + j * cellHeight;
        cells[index] = new Cell(new Rect(minPointXCell, minPointZCell,
            cellWidth, cellHeight));
      }
    }

    // fill points counter in cells
    for (int i = 0; i < points.Length; i++) {
      Vector3 point = points[i];
      // The cast truncates toward zero, so points just left of or below the bounds land in column
      // or row 0 before clamping. Points further out are clamped onto the edge cells too, not
      // dropped.
      int divX = (int) ((point.x - minPointX) / cellWidth);
      int divZ = (int) ((point.z - minPointZ) / cellHeight);

      divX = Mathf.Clamp(divX, 0, numDivisionsX - 1);
      divZ = Mathf.Clamp(divZ, 0, numDivisionsZ - 1);

      // Cells are stored row by row along X, matching the index used when the bounds are built.
      int index = divZ * numDivisionsX + divX;
      cells[index].numPoints++;
    }

    // compute maximum quantity of points in one cell
    maxPointsInCell = 1;
    numCellsWithPoints = 0;
    for (int i = 0; i < cells.Length; i++) {
      maxPointsInCell = Mathf.Max(maxPointsInCell, cells[i].numPoints);
      if (cells[i].numPoints > 0) {
        numCellsWithPoints++;
      }
    }

    // Average points per occupied cell doubled, capped at the busiest cell, so one crowded cell
    // does not wash every other cell toward cold. Example: 1000 points in 100 occupied cells with
    // a busiest cell of 50 gives min(20, 50) = 20. Never divides by zero here, because at least
    // one point puts some cell above zero; with no points it becomes infinity, so every t is 0.
    float min1 = 2.0f * points.Length / numCellsWithPoints;
    float min2 = maxPointsInCell;
    numPointsForWarmColor = Mathf.Min(min1, min2);
  }

  protected virtual void GenerateGeometryForCell(Cell cell,
      List<Vector3> verts, List<Color> colors, List<int> indices)
  {
    int vertsCount = verts.Count;
    int indicesCount = indices.Count;

    Rect rect = cell.rect;
    verts.Add(new Vector3(rect.xMin, heatmapHeight, rect.yMin));
    verts.Add(new Vector3(rect.xMax, heatmapHeight, rect.yMin));
    verts.Add(new Vector3(rect.xMax, heatmapHeight, rect.yMax));
    verts.Add(new Vector3(rect.xMin, heatmapHeight, rect.yMax));

    // t runs from 0 at an empty cell to 1 at numPointsForWarmColor and can go past 1 for busier
    // cells, since that divisor may sit below the maximum.
    float t = cell.numPoints / numPointsForWarmColor;
    Color color;
    // The colour is interpolated from cold at t = 0 to warm at t = 1, and stays warm beyond that.
    color = Color.Lerp(coldColor, warmColor, t);

    if (hideEmptyCells && fullAlphaPoint > 0.0f)
    {
      // Alpha ramps linearly until t reaches fullAlphaPoint. Example: with fullAlphaPoint 0.25, a
      // cell at t = 0.1 gets alpha 0.4.
      color.a = Mathf.Min(t / fullAlphaPoint, 1.0f);
    } else {
      color.a = 1.0f;
    }

    colors.Add(color);
    colors.Add(color);
    colors.Add(color);
    colors.Add(color);

    // Indices 0,3,2 and 0,2,1 wind the quad in the opposite order to the point markers over the
    // same XZ layout.
    indices.Add(vertsCount + 0);
    indices.Add(vertsCount + 3);
    indices.Add(vertsCount + 2);
    indices.Add(vertsCount + 0);
    indices.Add(vertsCount + 2);
    indices.Add(vertsCount + 1);
  }
}
