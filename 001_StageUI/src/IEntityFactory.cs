/// <summary>
/// Фабрика сущностей
/// </summary>
public interface IEntityFactory
{
    /// <summary>
    /// Creates an entity from a game type and an entry id.
    /// </summary>
    CEntity Create(eType gameTypeID, int entryId);
}
