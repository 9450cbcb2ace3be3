/*
 * AI component for buildings that adds nothing to AIBase.
 */
using UnityEngine;

public class AIBuilding : AIBase {
	public AIBuilding() {

	}
}
