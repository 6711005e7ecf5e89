/*
 * Builds a game entity from its type by instantiating a prefab through the injected Zenject
 * container, so the new object gets its dependencies injected. Items take their prefab path from
 * their item record, looked up by entryId.
 */
using UnityEngine;
using Zenject; 

public class EntityFactory : MonoBehaviour, IEntityFactory
{
    [Inject] DiContainer _container;   

    public CEntity Create(eType gameTypeID, int entryId)
    {
        switch (gameTypeID) {

            case eType.ITEM:

                ItemProto itemProto = dbc.GetItem(entryId);
                var item = _container.InstantiatePrefab(Resources.Load<Transform> (itemProto.Prefab));                
                return item.GetComponent<CEntity>();

            case eType.ITEM_CONTAINER:
                var cont = _container.InstantiatePrefab(Resources.Load<Transform> ("wcontainer"));
                return cont.GetComponent<CEntity>();

            case eType.UNIT:
            // Units and players share one tank template and return its UUnit component.
            case eType.PLAYER:

                var tank = _container.InstantiatePrefab(G.gameConst.tankTemplate);
                return tank.GetComponent<UUnit>();              
        }
        // Any other type creates nothing and returns null.
        return null;
    }
}
