namespace Infrastructure
{
    /// <summary>
    /// Lets a wrapper hand back the component it stands for.
    /// </summary>
    public interface IGameComponent
    {
        GameComponent ThisComponent { get; }
    }
}
