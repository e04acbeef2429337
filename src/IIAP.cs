/// <summary>
/// Purchase interface: initialisation state check, proxy initialisation, buying by SKU, and
/// restoring.
/// </summary>
public interface IIAP
{
    bool IsInited();
    void Init(InAppPurchaseProxy proxy);
    void Buy(string sku);
    void Restore();
}
