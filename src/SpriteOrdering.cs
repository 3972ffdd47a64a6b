/*
 * Shifts the sort order of all child sprites by OrderInLayerOffset times 11, and can undo the
 * shift.
 */
using UnityEngine;

public class SpriteOrdering : MonoBehaviour {
	public int OrderInLayerOffset;
	private int DefaultOrder;
	private SpriteRenderer[] SRs;
	private int LayersCount = 11;

	/// <summary>
	/// For the non-opponent the offset is 6, a shift of 66; revert subtracts the same amount and
	/// restores the saved offset.
	/// </summary>
	public void ChangeOrder(bool isOpponent, bool revert = false) {
		if (!isOpponent && !revert) {
			DefaultOrder = OrderInLayerOffset;
			OrderInLayerOffset = 6;
		}
		if (revert) {
			OrderInLayerOffset *= -1;
		}
		else {
			OrderInLayerOffset = Mathf.Abs(OrderInLayerOffset);
		}
		SRs = base.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (var tmp in SRs) {
			tmp.sortingOrder += OrderInLayerOffset * LayersCount;
		}
		if (!isOpponent && revert) {
			OrderInLayerOffset = DefaultOrder;
		}
	}
}
