/// <summary>
/// A container item: its ChargeMax is how many bag slots it gives, its ChargeAmount how many hold an item.
/// </summary>
public class Bag : Item {
}
