/*
 * Controller contract for items: signals and activation default to doing nothing, so an
 * implementer only needs OnStateChange.
 */
using UniRx;

public interface IItemController
{
    public void SignalFire(bool isSignal) {}
    public void SignalAltFire(bool isSignal) {}
    public void SignalReload() {}
    public void SignalUse(bool isSignal) {}
    ReactiveProperty<eItemLifeEvent> OnStateChange { get; }
    public void Activate() {}
    public void Disactivate() {}
}
