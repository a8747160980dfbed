/*
 * Keeps a grid of height cells centred on the world origin, covering Width by Height units in the
 * XZ plane, with grid X mapped to world x and grid Y to world z. AddPosition writes samples, and
 * GetHeight, IsOccupied and GetClosestInoccupiedPos read them back. DilateOccupied, Fill and
 * LinearBlur post-process the grid by replacing it with a modified copy. Queries outside the
 * bounds return fixed fallbacks instead of indexing the array.
 */
using UnityEngine;


public class Heightmap
{
	public Heightmap(float width, float height, int numCellsX, int numCellsY, float yOffset)
	{
		Width = width;
		Height = height;
		NumCellsX = numCellsX;
		NumCellsY = numCellsY;
		YOffset = yOffset;

		m_cells = new SHeightmapCell[NumCellsX, NumCellsY];
		for (int x = 0; x < NumCellsX; x++)
			for (int y = 0; y < NumCellsY; y++)
				m_cells[x, y].Initialize(new Vector2(x * XGranularity, y * YGranularity));
	}



	public void CopyTo(out Heightmap heightmap)
	{
		heightmap = new Heightmap(Width, Height, NumCellsX, NumCellsY, YOffset);
		for (int x = 0; x < NumCellsX; x++)
			for (int y = 0; y < NumCellsY; y++)
				heightmap.m_cells[x, y] = m_cells[x, y].Copy();
	}

	public void Clear()
	{
		for (int x = 0; x < NumCellsX; x++)
			for (int y = 0; y < NumCellsY; y++)
				m_cells[x, y].Clear();
	}

	public void AddPosition(Vector3 pos)
	{
		// Bounds are half-open: the minimum edge is inside and the maximum edge is outside, which
		// keeps the index below the cell counts.
		if (pos.x < Center.x - Width * 0.5f ||
			pos.x >= Center.x + Width * 0.5f ||
			pos.z < Center.y - Height * 0.5f ||
			pos.z >= Center.y + Height * 0.5f)
			return;
		// For a 1200-unit, 600-cell map, x = 5 gives (5 + 600) / 2 = 302.5, which truncates to
		// cell 302.
		int x = (int)((pos.x - StartPoint.x) / XGranularity);
		int y = (int)((pos.z - StartPoint.y) / YGranularity);
		SHeightmapCell cell = m_cells[x, y];
		// The first sample always sets the cell. Later samples replace it only when they are both
		// nearer the cell's corner than the stored sample and lower after the offset is added.
		if (!cell.m_isSet || (Vector2.Distance(new Vector2(pos.x, pos.z), StartPoint + cell.m_gridPos) < cell.m_sampleDistance &&
			cell.m_height > pos.y + YOffset))
		{
			m_cells[x, y].m_isSet = true;
			m_cells[x, y].m_height = pos.y + YOffset;
			m_cells[x, y].m_sampleDistance = Vector2.Distance(new Vector2(pos.x, pos.z), StartPoint + cell.m_gridPos);
		}
	}

	public float GetHeight(Vector2 pos)
	{
		if (pos.x < Center.x - Width * 0.5f ||
			   pos.x >= Center.x + Width * 0.5f ||
			   pos.y < Center.y - Height * 0.5f ||
			   pos.y >= Center.y + Height * 0.5f)
			return 10000.0f;
		int x = (int)((pos.x - StartPoint.x) / XGranularity);
		int y = (int)((pos.y - StartPoint.y) / YGranularity);
		return m_cells[x, y].m_height;
	}

	public bool IsOccupied(Vector2 pos)
	{
		if (pos.x < Center.x - Width * 0.5f ||
			pos.x >= Center.x + Width * 0.5f ||
			pos.y < Center.y - Height * 0.5f ||
			pos.y >= Center.y + Height * 0.5f)
			return false;
		int x = (int)((pos.x - StartPoint.x) / XGranularity);
		int y = (int)((pos.y - StartPoint.y) / YGranularity);
		return m_cells[x, y].m_isSet;
	}

	public bool GetClosestInoccupiedPos(ref Vector2 pos, int maxDist, bool useDir, Vector2 dir)
	{
		if (pos.x < Center.x - Width * 0.5f ||
			pos.x >= Center.x + Width * 0.5f ||
			pos.y < Center.y - Height * 0.5f ||
			pos.y >= Center.y + Height * 0.5f)
			return false;

		int x = (int)((pos.x - StartPoint.x) / XGranularity);
		int y = (int)((pos.y - StartPoint.y) / YGranularity);

		bool found = false;
		// Searches squares of growing radius up to maxDist cells, rescanning the inner cells each
		// time. The first free cell in scan order is taken, not the nearest one by distance.
		for (int offset = 0; offset <= maxDist && !found; offset++)
		{
			for (int i = x - offset; i <= x + offset && !found; i++)
			{
				for (int j = y - offset; j <= y + offset && !found; j++)
				{
					if (i < 0 || i >= NumCellsX || j < 0 || j >= NumCellsY)
						continue;
					if (!m_cells[i, j].m_isSet)
					{
						if (useDir)
						{
							// With useDir, only cells within about 25.8 degrees of dir are
							// accepted (dot above 0.9, assuming dir is normalized). The start cell
							// normalizes to zero and is skipped.
							Vector2 testDir = (m_cells[i, j].m_gridPos - m_cells[x, y].m_gridPos).normalized;
							if (Vector2.Dot(testDir, dir) <= 0.9f)
								continue;
						}
						found = true;
						// Returns the world centre of the found cell; for example, cell 302 on a
						// 2-unit grid starting at -600 gives 5.
						pos.x = m_cells[i, j].m_gridPos.x + StartPoint.x + XGranularity * 0.5f;
						pos.y = m_cells[i, j].m_gridPos.y + StartPoint.y + YGranularity * 0.5f;
					}
				}
			}
		}

		return found;
	}

	public void DilateOccupied(int dilateSize)
	{
		// Reads from the original array and writes to a value copy, so cells set in this pass do
		// not spread further.
		SHeightmapCell[,] cells = (SHeightmapCell[,])m_cells.Clone();
		for (int x = 0; x < NumCellsX; x++)
		{
			for (int y = 0; y < NumCellsY; y++)
			{
				if (!m_cells[x, y].m_isSet)
					continue;
				for (int x2 = Mathf.Max(0, x - dilateSize); x2 <= Mathf.Min(NumCellsX - 1, x + dilateSize); x2++)
				{
					for (int y2 = Mathf.Max(0, y - dilateSize); y2 <= Mathf.Min(NumCellsY - 1, y + dilateSize); y2++)
					{
						if (!m_cells[x2, y2].m_isSet)
						{
							cells[x2, y2].m_isSet = true;
							// When several set cells reach the same free cell, the last one
							// visited in x-then-y order supplies its height.
							cells[x2, y2].m_height = m_cells[x, y].m_height;
							cells[x2, y2].m_sampleDistance = 0.0f;
						}
					}
				}
			}
		}
		m_cells = (SHeightmapCell[,])cells.Clone();
	}

	public void Fill(float height)
	{
		for (int x = 0; x < NumCellsX; x++)
		{
			for (int y = 0; y < NumCellsY; y++)
			{
				if (!m_cells[x, y].m_isSet)
					m_cells[x, y].DefaultTo(height);
			}
		}
	}

	public void LinearBlur(int blurDepth)
	{
		// Separable box blur: a pass along x, then a pass along y over that result. Each pass
		// averages up to 2 * blurDepth + 1 cells, clipped at the edges; blurDepth 1 at x = 0
		// averages cells 0 and 1. Unset cells take part with their stored height.
		SHeightmapCell[,] cells = (SHeightmapCell[,])m_cells.Clone();
		for (int x = 0; x < NumCellsX; x++)
		{
			for (int y = 0; y < NumCellsY; y++)
			{
				float height = 0.0f;
				int curDepth = 0;
				for (int x2 = Mathf.Max(0, x - blurDepth); x2 <= Mathf.Min(NumCellsX - 1, x + blurDepth); x2++)
				{
					height += m_cells[x2, y].m_height;
					curDepth++;
				}
				cells[x, y].m_height = height / curDepth;
			}
		}

		m_cells = (SHeightmapCell[,])cells.Clone();
		for (int y = 0; y < NumCellsY; y++)
		{
			for (int x = 0; x < NumCellsX; x++)
			{
				float height = 0.0f;
				int curDepth = 0;
				for (int y2 = Mathf.Max(0, y - blurDepth); y2 <= Mathf.Min(NumCellsY - 1, y + blurDepth); y2++)
				{
					height += m_cells[x, y2].m_height;
					curDepth++;
				}
				cells[x, y].m_height = height / curDepth;
			}
		}

		m_cells = (SHeightmapCell[,])cells.Clone();
	}

    public void WriteToDebugTexture()
    {
        if (Debug.isDebugBuild)
        {
            Texture2D tex = new Texture2D(NumCellsX, NumCellsY);
            foreach (var cell in m_cells)
            { 
                // Set cells are coloured by height scaled by 0.001 for red and green and 0.01 for
                // blue, and unset cells are black. Pixel coordinates come from each cell's grid
                // offset.
                if(cell.m_isSet)
                    tex.SetPixel((int)(cell.m_gridPos.x / XGranularity), (int)(cell.m_gridPos.y / YGranularity), new Color(cell.m_height * 0.001f, cell.m_height * 0.001f, cell.m_height * 0.01f));
                else
                    tex.SetPixel((int)(cell.m_gridPos.x / XGranularity), (int)(cell.m_gridPos.y / YGranularity), Color.black);
            }

            var bytes = tex.EncodeToPNG();
            Object.Destroy(tex);
            using (var file = System.IO.File.Open("C:/Users/DevUser/Dev/Heightmap.png", System.IO.FileMode.Create))
            {
                var binary = new System.IO.BinaryWriter(file);
                binary.Write(bytes);
            }
        }
    }

	/// <summary>
	/// Per-cell state: whether a sample or default was written, the offset from StartPoint, the
	/// height, and the distance of the kept sample from the cell corner, where float.MaxValue means
	/// none.
	/// </summary>
	private struct SHeightmapCell
	{
		public bool m_isSet;
		public Vector2 m_gridPos;
		public float m_height;
		public float m_sampleDistance;

		public void Initialize(Vector2 gridPos)
		{
			m_isSet = false;
			m_gridPos = gridPos;
			m_height = 0.0f;
			m_sampleDistance = float.MaxValue;
		}

		public void Clear()
		{
			m_isSet = false;
			m_height = 0.0f;
			m_sampleDistance = float.MaxValue;
		}

		public void DefaultTo(float height)
		{
			m_isSet = true;
			m_height = height;
			// A zero distance means no later AddPosition sample can count as nearer, so filled or
			// dilated cells keep their height.
			m_sampleDistance = 0.0f;
		}

		public SHeightmapCell Copy()
		{
			SHeightmapCell cell = new SHeightmapCell();
			cell.m_isSet = m_isSet;
			cell.m_gridPos = m_gridPos;
			cell.m_sampleDistance = m_sampleDistance;
			cell.m_height = m_height;
			return cell;
		}
	}


	private float Width { get; set; }
	private float Height { get; set; }
	private int NumCellsX { get; set; }
	private int NumCellsY { get; set; }
	private float YOffset { get; set; }

	private float XGranularity { get { return Width / NumCellsX; } }
	private float YGranularity { get { return Height / NumCellsY; } }
	/// <summary>
	/// The grid is centred on the origin, so StartPoint is (-Width / 2, -Height / 2).
	/// </summary>
	private Vector2 Center { get { return Vector2.zero; } }
	private Vector2 StartPoint { get { return new Vector2(Center.x - Width * 0.5f, Center.y - Height * 0.5f); } }

	private SHeightmapCell[,] m_cells;
}
