/// <summary>
/// A promo handed to Brain.RunSetPromoWaitForBilling, which waits for billing before setting it.
/// No code reads its contents.
/// </summary>
public class PromoResponse
{
}
