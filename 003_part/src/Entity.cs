/// <summary>
/// Base of the server's world objects: each one is backed by its data object, which carries the guid.
/// </summary>
public abstract class Entity {
    public abstract EntityData dto { get; }
    public ObjectGuid Guid => dto.Guid;

    public virtual void SaveToDB() {
        DBase.SaveDB(dto);
    }
}
