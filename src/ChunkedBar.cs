/*
 * Builds a segmented bar from pooled Graphic chunks placed side by side through their horizontal
 * anchors. _amount tracks where the next chunk starts, and Clear resets it to zero and clears the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChunkedBar : MonoBehaviour {

	[SerializeField]
	private Graphic _prefab;

	private PrefabPool<Graphic> _chunkPool;
	private float _amount;



	void Awake() {
		_chunkPool = new PrefabPool<Graphic>(_prefab);
		_chunkPool.ClearFunc += (x) => {
			x.gameObject.SetActive(false);
		};

		if (_prefab != null) {
			_prefab.gameObject.SetActive(false);
		}
	}

	public void Clear() {
		_amount = 0;
		_chunkPool.Clear();
	}

	public void AddChunk(float amount, Color color) {
		var chunk = _chunkPool.Take();
		if (chunk == null) {
			return;
		}

		chunk.gameObject.SetActive(true);
		chunk.color = color;
		var chunkTrans = chunk.GetComponent<RectTransform>();
		chunkTrans.SetParent(transform);
		chunkTrans.SetAsFirstSibling();
		chunkTrans.localPosition = Vector2.zero;
		chunkTrans.localRotation = Quaternion.identity;
		chunkTrans.localScale = Vector2.one;
		var prefabTrans = _prefab.GetComponent<RectTransform>();
		chunkTrans.anchorMin = prefabTrans.anchorMin;
		chunkTrans.anchorMax = prefabTrans.anchorMax;
		var anchorMin = chunkTrans.anchorMin;
		// Each chunk spans from the running total to the total plus its amount. AddChunk(0.25)
		// then AddChunk(0.5) give spans of 0–0.25 and 0.25–0.75.
		anchorMin.x = _amount;
		chunkTrans.anchorMin = anchorMin;
		_amount += amount;
		var anchorMax = chunkTrans.anchorMax;
		anchorMax.x = _amount;
		chunkTrans.anchorMax = anchorMax;
		// Zero offsets make the rect fill its anchors exactly.
		chunkTrans.offsetMin = Vector2.zero;
		chunkTrans.offsetMax = Vector2.zero;
	}

}
