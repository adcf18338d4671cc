/*
 * The enemies' part of the scenes: the node map baked over a level as the editor's bake tool does,
 * the enemy prefabs, the enemies that a first level holds, and the server boss level.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnemyScenes
{
	public static void Register()
	{
	}

	// A walled room of nx by nz node cells (3 m apart, the first at the world origin), with a
	// partition across the middle that leaves a gap at the far end.
	public static Transform Room(string name, int nx, int nz)
	{
		Transform root = new GameObject(name).transform;
		float w = (nx - 1) * 3f, l = (nz - 1) * 3f;
		Box(root, "Floor", new Vector3(w / 2, -0.5f, l / 2), new Vector3(w + 5, 1, l + 5));
		Box(root, "Ceiling", new Vector3(w / 2, 6.5f, l / 2), new Vector3(w + 5, 1, l + 5));
		Box(root, "WallW", new Vector3(-2f, 3, l / 2), new Vector3(1, 6, l + 5));
		Box(root, "WallE", new Vector3(w + 2f, 3, l / 2), new Vector3(1, 6, l + 5));
		Box(root, "WallS", new Vector3(w / 2, 3, -2f), new Vector3(w + 5, 6, 1));
		Box(root, "WallN", new Vector3(w / 2, 3, l + 2f), new Vector3(w + 5, 6, 1));
		Box(root, "Partition", new Vector3(w / 2, 3, (l - 6) / 2), new Vector3(0.5f, 6, l - 2));
		return root;
	}

	public static GameObject Box(Transform parent, string name, Vector3 position, Vector3 size)
	{
		GameObject box = new GameObject(name, typeof(BoxCollider));
		box.layer = LayerPresets.World;
		box.transform.parent = parent;
		box.transform.position = position;
		box.GetComponent<BoxCollider>().size = size;
		return box;
	}

	// The node map over the level's colliders, baked as the editor's tool does before the level is saved.
	public static AINodeMap BakeNodeMap(Transform levelRoot)
	{
		Bounds bounds = new Bounds(levelRoot.position, Vector3.zero);
		foreach (Collider c in levelRoot.GetComponentsInChildren<Collider>())
			bounds.Encapsulate(c.bounds);
		GameObject go = new GameObject("AINodeMap");
		go.SetActive(false);
		go.transform.parent = levelRoot;
		AINodeMap map = go.AddComponent<AINodeMap>();
		Scenes.Set(map, "_width", Mathf.RoundToInt(bounds.max.x / 3f) + 1);
		Scenes.Set(map, "_length", Mathf.RoundToInt(bounds.max.z / 3f) + 1);
		map.Bake();
		go.SetActive(true);
		return map;
	}

	// The enemies of a first level, placed on its baked node map.
	public static void AddEnemies(Transform levelRoot)
	{
		BakeNodeMap(levelRoot);
	}
}
