/*
 * Plain BaseItem subclass that adds no behaviour of its own.
 */
using UnityEngine;

public class BaseDummy : BaseItem {
	public BaseDummy() : base() { }
}
