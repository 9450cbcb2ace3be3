/// <summary>
/// A part of a context: made by the context's addModules, started once all are added, disposed with the context.
/// </summary>
public interface IModule
{
    void start();
    void dispose();
}
