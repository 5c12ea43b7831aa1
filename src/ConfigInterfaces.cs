namespace Infrastructure
{
    /// <summary>
    /// Marks a class that ConfigUtils.ParseConfigValue builds from a config entity, through a
    /// constructor taking that ConfigEntity.
    /// </summary>
    public interface ICreateFromConfig
    {
    }

    /// <summary>
    /// Marks a class that ConfigUtils.ParseConfigValue builds from a config string, through a
    /// constructor taking that string.
    /// </summary>
    public interface ICreateFromString
    {
    }
}
