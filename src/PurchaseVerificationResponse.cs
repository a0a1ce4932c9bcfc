/// <summary>
/// Holds the valid flag read from a successful verification reply.
/// </summary>
public class PurchaseVerificationResponse
{
    public bool valid;
}
