namespace Infrastructure
{
    /// <summary>
    /// Lets a wrapper hand back the entity it stands for.
    /// </summary>
    public interface IGameEntity
    {
        GameEntity ThisEntity { get; }
    }
}
