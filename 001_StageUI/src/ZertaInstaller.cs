/*
 * Zenject installer that binds itself as IInitializable and registers Zerta as a non-lazy
 * singleton under its interfaces and its own type. The container therefore creates a Zerta, and
 * Zerta's Initialize logs a line.
 */
using UnityEngine;
using Zenject;

public class Zerta : IInitializable {
    public int Get() {
        return 1333;
    }

    public void Initialize() {
        Debug.Log(".,......Zerta : IInitializable.....");
    }
}

public class ZertaInstaller : MonoInstaller, IInitializable {
    Zerta _zerta;

    public void Initialize() {
    }

    public override void InstallBindings() {
        Container.Bind<IInitializable>().FromInstance(this);

        _zerta = new Zerta();
        Container.BindInterfacesAndSelfTo<Zerta>().AsSingle().NonLazy();
    }
}
