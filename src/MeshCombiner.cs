/*
 * Batches moving objects that share a mesh and material into one combined mesh per key. Each
 * MeshCombineAgent, on start, registers its MeshFilter with the combiner for its mesh and material
 * name, then removes its own MeshRenderer so only the group draws it. The combiner rebuilds its
 * CombineInstance array whenever a filter is added or removed, and every frame refreshes each
 * world matrix and recombines into its own mesh. Combiner objects are created on demand under the
 * scene's "combinedMeshes" object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MeshCombineAgent : MonoBehaviour
{
	MeshCombiner combiner;
	MeshFilter filter;
	void Start()
	{
		filter = GetComponent<MeshFilter> ();
		MeshRenderer mr = GetComponent<MeshRenderer> ();

		combiner = MeshCombiner.getCombiner (filter.mesh.name + "_" + mr.material.name);

		combiner.addFilter (filter);

		// Reading mr.material above gives this renderer its own material copy. That copy is
		// destroyed unless it is the one the combiner adopted from its first filter.
		if (combiner.meshRenderer.sharedMaterial != mr.sharedMaterial)
			Destroy (mr.sharedMaterial);
		Destroy (GetComponent<MeshRenderer> ());
	}

	void OnDestroy()
	{
		combiner.removeFilter (filter);
	}
}

public class MeshCombiner : MonoBehaviour
{
	private static Dictionary<string,GameObject> combinerMap = new Dictionary<string, GameObject>();
	private static GameObject meshGroupRoot;

	public static MeshCombiner getCombiner(string name)
	{
		ensureMeshGroupRoot ();

		// A missing key or an entry whose GameObject was destroyed both lead to a new group, which
		// replaces the map entry.
		if (!combinerMap.ContainsKey (name) || combinerMap [name] == null)
		{
			GameObject mcn = Helpers.create ("etc/support/combinedMeshGroup");
			mcn.transform.SetParent (meshGroupRoot.transform);
			mcn.name = name;

			combinerMap [name] = mcn;
		}

		return combinerMap [name].GetComponent<MeshCombiner> ();
	}

	static void ensureMeshGroupRoot()
	{
		// Singleton
		if (meshGroupRoot == null)
		{
			meshGroupRoot = GameObject.Find ("combinedMeshes");
		}
	}




	public MeshFilter meshFilter;
	public MeshRenderer meshRenderer;

	List <MeshFilter> subMeshes = new List <MeshFilter> ();
	CombineInstance[] combineInstances = new CombineInstance[0];

	Material mat;

	/// <summary>
	/// The first filter's material becomes the combined renderer's material. Later filters share
	/// the key, so they share the material name.
	/// </summary>
	public void addFilter (MeshFilter filter)
	{
		if (mat == null)
		{
			mat = filter.GetComponent<MeshRenderer> ().material;
			meshRenderer.material = mat;
		}

		subMeshes.Add (filter);
		rebuildInstanceList ();
	}

	public void removeFilter (MeshFilter filter)
	{
		subMeshes.Remove (filter);
		rebuildInstanceList ();
	}

	void rebuildInstanceList ()
	{
		int i = 0, s = subMeshes.Count;
		// The array is resized to exactly the filter count, which keeps Update's indices within
		// both collections.
		combineInstances = new CombineInstance[s];
		for (; i < s; i++)
		{
			combineInstances [i].mesh = subMeshes [i].sharedMesh;
			combineInstances [i].transform = subMeshes [i].transform.localToWorldMatrix;
		}
	}

	void Update()
	{

		for (int i = subMeshes.Count, j = 0; j < i; j++)
		{

			// Always updated, they're always moving.
			combineInstances [j].transform = subMeshes [j].transform.localToWorldMatrix;
		}

		// Merging submeshes yields one submesh drawn with the single material. The vertices are
		// placed by world matrices and then drawn through the group object's own transform.
		meshFilter.mesh.CombineMeshes (combineInstances, true);
	}
}
