/*
 * Supplies the OnStateChange property IItemController requires, starting at the enum default.
 */
using UniRx;

public partial class ItemDummyController : IItemController
{
    public ReactiveProperty<eItemLifeEvent> OnStateChange { get; } = new ReactiveProperty<eItemLifeEvent>();
}
