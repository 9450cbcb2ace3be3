using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A model in Wavefront OBJ text: its vertices ("v x y z") and faces ("f" with 1-based or negative vertex indices,
/// each written "i", "i/t", "i//n" or "i/t/n"); faces of more than three corners are split into a fan of triangles.
/// </summary>
public class WavefrontObj
{
	private List<Vector3> _vertices = new List<Vector3>();
	private List<int> _triangles = new List<int>();

	public WavefrontObj(string text)
	{
		foreach (string line in text.Split('\n'))
		{
			string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length >= 4 && parts[0] == "v")
			{
				_vertices.Add(new Vector3(number(parts[1]), number(parts[2]), number(parts[3])));
			}
			else if (parts.Length >= 4 && parts[0] == "f")
			{
				for (int i = 2; i < parts.Length - 1; i++)
				{
					_triangles.Add(index(parts[1]));
					_triangles.Add(index(parts[i]));
					_triangles.Add(index(parts[i + 1]));
				}
			}
		}
	}

	public Mesh toMesh()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = _vertices.ToArray();
		mesh.triangles = _triangles.ToArray();
		return mesh;
	}

	private static float number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	private int index(string corner)
	{
		int i = int.Parse(corner.Split('/')[0], CultureInfo.InvariantCulture);
		return i < 0 ? _vertices.Count + i : i - 1;
	}
}
