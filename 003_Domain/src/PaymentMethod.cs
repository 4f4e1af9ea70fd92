/// <summary>
/// 付款方式列舉 (Payment Method Enumeration)
/// 用於記錄使用者結帳時實際使用的物理付款工具。
/// </summary>
public enum PaymentMethod
{
    /// <summary>No method chosen yet (a new order).</summary>
    None = 0,

    /// <summary>
    /// [1] 信用卡 (Credit Card)
    /// 例如：Visa、MasterCard、JCB、American Express (AmEx) 等。
    /// </summary>
    CreditCard = 1,

    /// <summary>
    /// [2] ATM 轉帳 (Virtual Account - ATM)
    /// 透過實體 ATM 櫃員機或行動銀行 App 進行轉帳繳費。
    /// </summary>
    ATM = 2,

    /// <summary>
    /// [3] 超商付款代碼 (Convenience Store - Payment Code)
    /// 在 7-ELEVEN (統一)、全家 (Family Mart)、萊爾富 (Hi-Life)、OK 超商 等。
    /// 顧客報出螢幕上的「純數字付款代碼」給店員輸入繳費。
    /// </summary>
    ConvenienceStoreCode = 3,

    /// <summary>
    /// [4] 超商條碼 (Convenience Store - Barcode)
    /// 在 7-ELEVEN (統一)、全家 (Family Mart)、萊爾富 (Hi-Life) 等。
    /// 顧客直接掃描手機螢幕上的「超商三段式付款條碼」進行感應繳費。
    /// </summary>
    ConvenienceStoreBarcode = 4,

    // ====== 系統測試專用選項 ======
    Fake = 99
}
