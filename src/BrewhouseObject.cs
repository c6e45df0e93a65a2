/*
 * Groups an id and a level number with one Unity GameObject, all set at construction.
 */
using UnityEngine;

public class BrewhouseObject {

	public int id;
	public int level;
	public GameObject gameObject;

	public BrewhouseObject(int i, int lev, GameObject go) {
		id = i;
		level = lev;
		gameObject = go;
	}
}
