/*
 * Abstract Entity subtype that Player derives from; declares only a protected constructor.
 */
using Config;

public abstract class Unit : Entity { 
    protected Unit() { }
}
