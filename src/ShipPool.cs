/// <summary>
/// The craft models of a context (ItemFactory parents them under the craft templates); tagged "mesh" so that their
/// holders find them among the craft's children.
/// </summary>
public class ShipPool : GameObjectPool
{
	public ShipPool() : base("mesh")
	{
	}
}
