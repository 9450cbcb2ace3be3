/// <summary>
/// The health bars that VitalBar hangs on items; tagged "bar" so that their holders find them among the item's children.
/// </summary>
public class VitalBarPool : GameObjectPool
{
	public VitalBarPool() : base("bar")
	{
	}
}
