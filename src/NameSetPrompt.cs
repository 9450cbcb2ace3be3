/*
 * Holds no state or behavior, and constructing it does nothing.
 */
using UnityEngine;

public class NameSetPrompt
{
	public NameSetPrompt()
	{
	}
}
