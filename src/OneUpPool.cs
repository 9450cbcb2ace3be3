/// <summary>
/// The rising texts over items (etc/oneUpText, run by BaseOneUpText, which returns itself here when done).
/// </summary>
public class OneUpPool : GameObjectPool
{
}
